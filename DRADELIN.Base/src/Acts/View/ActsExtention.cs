/*
 * Maps act states and car cleanliness statuses to Russian labels for the rent view, returning an
 * empty string for any value not listed.
 */
namespace DRADELIN.Base.Acts.View
{
    public static class ActsExtention
    {
        public static string ToBaseViewRentRepresentation(this ActStates instance)
        {
            switch (instance)
            {
                case ActStates.None:
                    return "ожидает заполнения";
                case ActStates.Selected:
                    return "взят в работу";
                case ActStates.InProgress:
                    return "в работе";
                case ActStates.Finished:
                    return "завершен";
                case ActStates.Canceled:
                    return "отменен";
                case ActStates.Aborted:
                    return "отказ клиента";
                case ActStates.Draft:
                    return "ожидает принятия";
            }
            // This line is reached for any act state without its own case, so an unlisted value
            // shows as a blank label.
            return "";
        }

        public static string ToBaseViewRentRepresentation(this AutoCleanStatus instance)
        {
            switch (instance)
            {
                case AutoCleanStatus.Clean:
                    return "Чистый";
                case AutoCleanStatus.Dirty:
                    return "Грязный";
            }
            // Any cleanliness status other than clean or dirty falls through to an empty label.
            return "";
        }
    }
}
