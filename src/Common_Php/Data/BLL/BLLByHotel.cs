/*
 * Builds the per-night XML breakdown of a hotel booking item and totals its net price.
 * ByNightRooms walks the item's nightly prices from its start date, appending one Night element
 * per night, plus extra Night rows for breakfast, lunch or dinner extras served on that date.
 * NewChildNode creates each field element, and the caller attaches it to the Night.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using EZCommon;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Returns the same XmlSubItem it was given, now holding the Night children, together with
        /// the summed price of the room nights and matched meals.
        /// </summary>
        Tuple<XmlElement, decimal> ByNightRooms(XmlDocument Doc, XmlElement XmlSubItem, CSubItem SubItem, string Symbol)
        {
            decimal cNetPrice = 0.0M;
            // With no nightly price list, nothing is appended and the total is zero.
            if (SubItem.ResNightPriceList == null ||
                SubItem.ResNightPriceList.lst == null)
                return new Tuple<XmlElement, decimal>(XmlSubItem, cNetPrice);

            // The date starts at dtStart and moves one day per list entry, so the entries are
            // taken as consecutive nights in order.
            DateTime dtDate = SubItem.dtStart;

            foreach (CResNightPrice Night in SubItem.ResNightPriceList.lst)
            {
                cNetPrice += Night.cPrice;

                XmlElement XmlNight = Doc.CreateElement("Night");
                XmlSubItem.AppendChild(XmlNight);

                // The label spans this night and the next day. For example, 5 to 6 May gives "05 -
                // 06 May", while 30 June to 1 July gives "30 June - 01 July" because the months
                // differ.
                DateTime dtTo = dtDate.AddDays(1);

                // Date
                XmlNight.AppendChild(NewChildNode(Doc, "Date", string.Format("{0} - {1}", (dtDate.Month == dtTo.Month)? dtDate.ToString("dd"):dtDate.ToString("dd MMMM", new System.Globalization.CultureInfo("en-US")), dtTo.ToString("dd MMMM", new System.Globalization.CultureInfo("en-US")))));

                // Price  
                XmlNight.AppendChild(NewChildNode(Doc, "Price", string.Format("{0} {1}", Night.cPrice.ToString("0.00"), Symbol)));
                
                // Adults
                XmlNight.AppendChild(NewChildNode(Doc, "Adults", Night.iAdults.ToString()));

                // Children
                XmlNight.AppendChild(NewChildNode(Doc, "Children", Night.iChilds.ToString()));

                // Infants
                XmlNight.AppendChild(NewChildNode(Doc, "Infants", Night.iInfants.ToString()));

                // Board
                XmlNight.AppendChild(NewChildNode(Doc, "Board", Convert.ToInt16(Night.eBoardBase).ToString()));

                // Rate
                XmlNight.AppendChild(NewChildNode(Doc, "Rate", string.IsNullOrEmpty(Night.sChnlRate) ? "" : Night.sChnlRate));

                // Add flat meal if exist
                foreach (CAdd Add in SubItem.lstAdds)
                {
                    // Only meal extras add rows, and any other extra type is skipped.
                    switch (Add.eExtraType)
                    {
                        case eExtraType_t.Breakfast:
                        case eExtraType_t.Lunch:
                        case eExtraType_t.Dinner:
                            foreach (CMealTimingLine MealTimingLine in Add.lstMealsTiming)
                            {
                                // Matching uses the calendar date only, ignoring the time of day.
                                if (dtDate.Date == MealTimingLine.dtDate.Date)
                                {
                                    // When the line has any adults, only adults are charged. For
                                    // example, 2 adults at 10.00 gives 20.00 and the line's
                                    // children add nothing. Otherwise children are charged at the
                                    // child rate.
                                    decimal cPrice = MealTimingLine.iAdults > 0 ? Add.cUnitPrice_Adult * MealTimingLine.iAdults : Add.cUnitPrice_Child * MealTimingLine.iChilds;
                                    cNetPrice += cPrice;

                                    // The meal row is a sibling Night placed right after its room
                                    // night, with blank fields except Price and Rate.
                                    XmlNight = Doc.CreateElement("Night");
                                    XmlSubItem.AppendChild(XmlNight);

                                    // Date
                                    XmlNight.AppendChild(NewChildNode(Doc, "Date", string.Empty));

                                    // Price  
                                    XmlNight.AppendChild(NewChildNode(Doc, "Price", string.Format("{0} {1}", cPrice.ToString("0.00"), Symbol)));

                                    // Adults
                                    XmlNight.AppendChild(NewChildNode(Doc, "Adults", string.Empty));

                                    // Children
                                    XmlNight.AppendChild(NewChildNode(Doc, "Children", string.Empty));

                                    // Infants
                                    XmlNight.AppendChild(NewChildNode(Doc, "Infants", string.Empty));

                                    // Board
                                    XmlNight.AppendChild(NewChildNode(Doc, "Board", string.Empty));

                                    // Rate
                                    XmlNight.AppendChild(NewChildNode(Doc, "Rate", string.Format("{0} x {1}", MealTimingLine.iAdults > 0 ? MealTimingLine.iAdults : MealTimingLine.iChilds, Add.sDesc)));
                                    // Stops at the first matching timing line, so each extra adds
                                    // at most one row per night.
                                    break;
                                }
                            }
                            break;
                    }
                }

                dtDate = dtDate.AddDays(1);
            }

            return new Tuple<XmlElement, decimal>(XmlSubItem, cNetPrice);
        }

        /// <summary>
        /// Returns a detached element holding one text node with the value, and the caller must
        /// append it.
        /// </summary>
        XmlElement NewChildNode(XmlDocument Doc, string Name, string Value)
        {
            XmlText XmlValue = Doc.CreateTextNode(Value);
            XmlElement XmlName = Doc.CreateElement(Name);
            XmlName.AppendChild(XmlValue);
            return XmlName;
        }
    }
}
