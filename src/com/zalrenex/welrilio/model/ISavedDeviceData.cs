using System;

namespace com.zalrenex.welrilio.model
{
  /// <summary>
  /// This interface provides information about a device reading that has been saved (in frame of unit frame for example)
  /// but <u>not</u> yet parsed. So we don't have access to the data value or other parsed
  /// information (only information found in the saved file name)
  /// </summary>
  public interface ISavedDeviceData
  {

    /// <summary>
    /// Get the earliest data date for this saved recording
    /// </summary>
    /// <returns>a <see cref="System.DateTime"/> object</returns>
    System.DateTime getBeginningDate();

    /// <summary>
    /// Get the latest data date for this saved recording
    /// </summary>
    /// <returns>a <see cref="System.DateTime"/> object</returns>
    System.DateTime getLastDate();

    /// <summary>
    /// Get the earliest data date for this saved recording (with local offset)
    /// </summary>
    /// <returns>a <see cref="System.DateTime"/> object</returns>
    System.DateTime getBeginningDateWithOffset();

    /// <summary>
    /// Get the latest data date for this saved recording (with local offset)
    /// </summary>
    /// <returns>a <see cref="System.DateTime"/> object</returns>
    System.DateTime getLastDateWithOffset();

    /// <summary>
    /// Gets the radar's serial number
    /// </summary>
    /// <returns>the serial number</returns>
    string getDeviceId();

    /// <summary>
    /// Gets the name given for the radar
    /// </summary>
    /// <returns>the name</returns>
    string getDeviceName();

    /// <summary>
    /// Gets the file path (if a file has been saved),
    /// otherwise returns <see langword="null"/>.
    /// </summary>
    /// <returns>the file path</returns>
    string getFilePath();

    /// <summary>
    /// Gets the date the data were retrieved from the device
    /// </summary>
    /// <returns>the retrieval date</returns>
    DateTime getRetrievalDate();

    /// <summary>
    /// Gets the types of the data saved in the file.
    /// </summary>
    /// <returns>the data types</returns>
    int[] getDataTypes();

    /// <summary>
    /// Gets the files associated with this data. If no data set file is available,
    /// this calls the getFilePath(). 
    /// </summary>
    /// <returns>Files associated with this data</returns>
    string[] retrieveAllFiles();

    /// <summary>
    /// Unlike getFilePath, this is named as a retrieval step, so it may compute the path rather
    /// than return a stored one.
    /// </summary>
    string retrieveFilePath();

  }
}
