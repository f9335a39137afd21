using VelleDor.ContentManagement.Publishing.Placeholders;

namespace VelleDor.Web
{
    public partial class EventApproved
    {
        /// <summary>
        /// Fills the event fields from a placeholder's XML; false when it is not event data, so
        /// that other XML placeholders are skipped.
        /// </summary>
        private bool LoadPHDataXmlDocument(string sXml)
        {
            EventPlaceHolderData oData = EventPlaceHolderData.Read(sXml);
            if (oData == null)
            {
                return false;
            }
            EventTitle = oData.EventTitle;
            StartDate = oData.StartDate;
            EndDate = oData.EndDate;
            Location = oData.Location;
            Category = oData.Category;
            Description = oData.Description;
            return true;
        }
    }
}
