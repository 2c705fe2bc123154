// Stand-in for EasyMobile.StoreReview (Easy Mobile plug-in). The store's rating dialog is a service
// that is not rebuilt here: a request shows nothing.
namespace EasyMobile
{
    public static class StoreReview
    {
        public static bool IsRatingRequestDisabled()
        {
            // The dialog is never shown, so the user can never choose not to be asked again.
            return false;
        }

        public static int GetThisYearRemainingRequests()
        {
            // No dialog is shown, so none of this year's requests is used up.
            return int.MaxValue;
        }

        public static void RequestRating()
        {
            // There is no store to show the rating dialog.
        }
    }
}
