/*
 * Carries a SortModel to subscribers: Key reads the model's key, and GetModel returns
 * ReflectionHelper.Clone(model), not the held instance.
 */
using Elvavex.Helpers;

namespace Elvavex.Shop.Models
{
    public class SortUpdateEvent
    {
        SortModel model;

        public SortUpdateEvent(SortModel model)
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

        public SortModel GetModel()
        {
            return ReflectionHelper.Clone(model);
        }
    }
}
