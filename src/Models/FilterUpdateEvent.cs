/*
 * Carries a FilterModel to subscribers: Key reads the held model's key, and GetModel returns the
 * model's Clone() result instead of the instance.
 */
namespace Elvavex.Shop.Models
{
    public class FilterUpdateEvent
    {
        FilterModel model;

        public FilterUpdateEvent(FilterModel model)
        {
            this.model = model;
        }

        public string Key
        {
            get
            {
                return model.Key;
            }
        }

        public FilterModel GetModel()
        {
            return model.Clone();
        }
    }
}
