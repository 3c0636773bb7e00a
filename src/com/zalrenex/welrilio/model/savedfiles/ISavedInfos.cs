/*
 * Contract for saved device data nodes that form a tree through getParent and getChildren, each
 * exposing dates, counts and typed file lists.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model.savedfiles
{
  public interface ISavedInfos
  {
    string getDeviceSn();

    string findFirstDeviceSn();

    string getDeviceName();

    DateTime getRetrievalDate();

    DateTime getFirstDataDate();

    DateTime getLastDataDate();

    DateTime getCreationDate();

    DateTime getBeginDate();

    DateTime getEndDate();

    int getDataTypeCount();

    /// <summary>
    /// Returns a long, while getDataTypeCount returns an int.
    /// </summary>
    long getDataCount();

    List<DataFileDataTypeInfo> getDataTypes(bool allowCalculate);

    string getDatatypesAsString();

    List<ConfigFileInfo> getConfigurations();

    List<DataFileInfo> getDataFiles();

    List<UserFilterFileInfo> getFilters();

    List<ISavedInfos> getChildren();

    ISavedInfos getParent();

    bool isUseless();

    /// <summary>
    /// Returns an ISavedInfos, so the flag setters can be chained.
    /// </summary>
    ISavedInfos setUseless(bool isUseless);

    bool isArchived();

    ISavedInfos setArchived(bool isArchived);
  }
}
