/*
 * Extends the ObjectListView drag source so that dragging data-type elements also carries extra
 * type, device and date values. StartDrag first checks whether any selected element has a type in
 * isDataTypes. If one does, it temporarily adds six hidden columns and switches on hidden-column
 * transfer. It then lets the base class build the drag data, and afterwards removes the columns
 * and restores the flag.
 */
using BrightIdeasSoftware;
using com.zalrenex.welrilio.model;
using com.zalrenex.binary;
using Localizer;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public class DragSource : SimpleDragSource
    {
        /// <summary>
        /// Element types whose presence in the selection triggers the extra metadata columns.
        /// Group, single-item, filter and retrieval kinds all qualify.
        /// </summary>
        public static readonly List<Element.ElementType> isDataTypes = new List<Element.ElementType>(
              new Element.ElementType[] { Element.ElementType.GroupData, Element.ElementType.GroupFiles,Element.ElementType.GroupFilters,Element.ElementType.OneData,Element.ElementType.OneFile,Element.ElementType.Filter,Element.ElementType.OneRetrieval }
        );

        public DragSource() : base()
        {
        }
        public override object StartDrag(ObjectListView olv, MouseButtons button, OLVListItem item)
        {
            //among the selected items, check if an item is of one of the data types
            bool check = false;
            if (((ListView)olv).SelectedIndices.Count > 0)
            {
                foreach(int idx in ((ListView)olv).SelectedIndices)
                {
                    Element element = (Element)olv.GetModelObject(idx);
                    // The assignment keeps the latest test result, and the loop breaks at the
                    // first match. So check ends true if any selected element qualifies, and false
                    // only if none do.
                    if (check = (DragSource.isDataTypes.Contains(element.getType())))
                        break;
                }
            }
            else
            {
                // Without indexed selections this falls back to SelectedIndex, and the null test
                // covers the case where no model object comes back.
                Element element = (Element)olv.GetModelObject(olv.SelectedIndex);
                check = element != null && DragSource.isDataTypes.Contains(element.getType());
            }
            OLVColumn typeColumn = null;
            OLVColumn deviceColumn = null;
            OLVColumn retrievalDateColumn = null;
            OLVColumn firstData = null;
            OLVColumn lastData = null;
            OLVColumn fileCreated = null;

            // Saved so the list's own setting can be restored once the drag data exists.
            bool prevstate = olv.IncludeHiddenColumnsInDataTransfer;
            if (check)
            {
                typeColumn = new OLVColumn{AspectName = "getType",
                    DisplayIndex=6 
                };
                deviceColumn = new OLVColumn{ AspectName= "getElementDevice", DisplayIndex = 7 
                };
                retrievalDateColumn = new OLVColumn{ AspectName= "getRetrievalDateTicks", DisplayIndex = 8 
                };
                firstData = new OLVColumn{ AspectName ="getFirstDataDateTicks" , DisplayIndex = 9 
                };
                lastData = new OLVColumn { AspectName = "getLastDataDateTicks", DisplayIndex = 10 
                };
                fileCreated = new OLVColumn { AspectName = "getFileCreatedDateTicks", DisplayIndex = 11 
                };
                // These columns are added only to AllColumns, not to the visible Columns, so they
                // stay hidden. They reach the drag data only because hidden-column transfer is
                // enabled below.
                olv.AllColumns.Add(typeColumn);
                olv.AllColumns.Add(deviceColumn);
                olv.AllColumns.Add(retrievalDateColumn);
                olv.AllColumns.Add(firstData);
                olv.AllColumns.Add(lastData);
                olv.AllColumns.Add(fileCreated);

                if (!olv.IncludeHiddenColumnsInDataTransfer) {
                    olv.IncludeHiddenColumnsInDataTransfer = true;
                }
            }
            // The base class builds the transfer data from the current columns, so the extra
            // columns must be present now and removed only afterwards.
            object result = base.StartDrag(olv, button, item);
            if (check)
            {
                // Removing the columns afterwards leaves the list's column set as it was before
                // the drag.
                olv.AllColumns.Remove(typeColumn);
                olv.AllColumns.Remove(deviceColumn);
                olv.AllColumns.Remove(retrievalDateColumn);
                olv.AllColumns.Remove(firstData);
                olv.AllColumns.Remove(lastData);
                olv.AllColumns.Remove(fileCreated);
                if (!(olv.IncludeHiddenColumnsInDataTransfer == prevstate))
                {
                    olv.IncludeHiddenColumnsInDataTransfer = prevstate;
                }
            }
            return result;
        }
    }
}
