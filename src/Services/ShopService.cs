/*
 * Provides shop configuration per site and module, and reads the order states from it. GetConfig
 * looks up a stored config through AsActual. When none is found, it builds a default config with
 * four order states and saves it.
 */
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Web.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Shop.Services
{
    public class ShopService
    {
        FrontRequestInfoService frontRequestInfoService;

        public ShopService(FrontRequestInfoService frontRequestInfoService)
        {
            this.frontRequestInfoService = frontRequestInfoService;
        }

        public virtual Task<IEnumerable<OrderState>> GetOrderStatesAsync()
        {
            // A missing site gives null, which GetConfig turns into "base".
            string site = this.frontRequestInfoService.GetSite()?.FullName;
            return Task.FromResult(GetOrderStates(site));
        }

        public virtual IEnumerable<OrderState> GetOrderStates(string siteName = null, string moduleKey = null)
        {
           ShopConfig config = GetConfig(siteName, moduleKey);
            // A missing config or one without order states yields an empty list rather than null.
            return config?.OrderStates ?? new List<OrderState>();
        }

        /// <summary>
        /// An empty moduleKey falls back to the default module key.
        /// </summary>
        public ShopConfig GetConfig(string siteName = null, string moduleKey = null, bool saveIfEmpty = true)
        {
            // Only null falls back to "base"; an empty string is used as given.
            siteName = siteName ?? "base";
            moduleKey = moduleKey.NullOrEmpty(ElvavexShopHelpers.DefaultModuleKey);
            ShopConfig config = new ShopConfig() { SiteName = siteName, ModuleKey = moduleKey }.AsActual();
            // The default config's InitialState names its first order state, so the two must stay
            // in step if the default states change.
            if (config == null)
            {
                config = new ShopConfig()
                {
                    ModuleKey = moduleKey,
                    SiteName = siteName,

                    InitialState = "Nová"
                };
                config.OrderStates.Add(new OrderState() { Title = "Nová", Name = "Nová" });
                config.OrderStates.Add(new OrderState() { Title = "Rozpracovaná", Name = "Rozpracovaná" });
                config.OrderStates.Add(new OrderState() { Title = "Dokončená", Name = "Dokončená" });
                config.OrderStates.Add(new OrderState() { Title = "Zrušená", Name = "Zrušená" });
                config.Save();
            }
            return config;
        }
    }
}
