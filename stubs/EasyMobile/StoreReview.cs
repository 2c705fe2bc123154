// Stand-in for EasyMobile.StoreReview (Easy Mobile plug-in). The store's rating dialog is a service
// that is not rebuilt here: requests are only counted against the yearly limit.
using System;

namespace EasyMobile
{
    public static class StoreReview
    {
        const int kAnnualRequestCap = 3;

        static int requestYear;
        static int requestsThisYear;

        public static bool IsRatingRequestDisabled()
        {
            // The dialog is never shown, so the user can never choose not to be asked again.
            return false;
        }

        public static int GetThisYearRemainingRequests()
        {
            RollYear();
            return Math.Max(0, kAnnualRequestCap - requestsThisYear);
        }

        public static void RequestRating()
        {
            if (IsRatingRequestDisabled() || GetThisYearRemainingRequests() <= 0)
            {
                return;
            }
            requestsThisYear++;
        }

        static void RollYear()
        {
            int year = DateTime.Now.Year;
            if (year != requestYear)
            {
                requestYear = year;
                requestsThisYear = 0;
            }
        }
    }
}
