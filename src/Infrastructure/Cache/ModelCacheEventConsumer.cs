/*
 * Defines the plugin's cache keys and flushes all of them whenever a watched catalog, vendor, ACL,
 * store mapping or localization entity is inserted, updated or deleted. Every key text begins with
 * SpeedFilters_Pattern_PrefixCacheKey, so one prefix removal in SpeedFiltersCacheEventConsumer
 * drops every entry. The generic base implements the three entity event interfaces. Each concrete
 * subclass only closes it over one entity type and passes the cache manager through.
 */
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Vendors;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services.Events;

namespace MelveVo.Plugin.Misc.SpeedFilters.Infrastructure.Cache
{
    /// <summary>
    /// Represents a model cache event consumer
    /// </summary>
    public class ModelCacheEventConsumer
    {
        /// <summary>
        /// Every key below starts with this exact text. If a key stops matching it, that key's
        /// entries would survive the flush in ClearCacheAsync.
        /// </summary>
        public static string SpeedFilters_Pattern_PrefixCacheKey => "MelveVo.plugin." + PluginLog.SystemName + ".";

        /// <summary>
        /// ResolveViewPathHelper fills {0} with the theme name and {1} with the file. Each read of
        /// these expression-bodied properties builds a new CacheKey instance.
        /// </summary>
        public static CacheKey THEMES_PATH_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".ThemesPath.{0}.{1}");

        /// <summary>
        /// The Authorize.* keys and the Cache.* keys below each take three format values, which
        /// their callers supply.
        /// </summary>
        public static CacheKey SpeedFilters_Authorize_Category_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Authorize.Category.{0}-{1}-{2}");

        public static CacheKey SpeedFilters_Authorize_Manufacturer_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Authorize.Manufacturer.{0}-{1}-{2}");

        public static CacheKey SpeedFilters_Authorize_Vendor_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Authorize.Vendor.{0}-{1}-{2}");

        public static CacheKey SpeedFilters_Category_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Cache.Category.{0}-{1}-{2}");

        public static CacheKey SpeedFilters_Manufacturer_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Cache.Manufacturer.{0}-{1}-{2}");

        public static CacheKey SpeedFilters_Vendor_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Cache.Vendor.{0}-{1}-{2}");

        /// <summary>
        /// The search and specification option keys take a single format value.
        /// </summary>
        public static CacheKey SpeedFilters_Search_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Cache.Search.{0}");

        public static CacheKey SpeedFilters_SpecificationOptions_CacheKey => new CacheKey("MelveVo.plugin." + PluginLog.SystemName + ".Cache.SpecificationOptions.{0}");
    }

    /// <summary>
    /// The generic base behind every consumer in this file. Any insert, update or delete of TEntity
    /// empties the plugin's whole cache, not only the entries tied to the changed entity.
    /// </summary>
    public abstract class SpeedFiltersCacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>,
        IConsumer<EntityUpdatedEvent<TEntity>>,
        IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        /// <summary>
        /// The cache manager is injected once through the constructor and shared by every event
        /// handler of the instance.
        /// </summary>
        private readonly IStaticCacheManager _staticCacheManager; 

        protected SpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager)
        {
            _staticCacheManager = staticCacheManager;
        }

        /// <summary>
        /// This method is virtual, so a subclass can override it to narrow or widen what is
        /// removed. The default removes everything under the plugin prefix.
        /// </summary>
        protected virtual async Task ClearCacheAsync()
        {
            await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.SpeedFilters_Pattern_PrefixCacheKey);
         }

        /// <summary>
        /// The event message is ignored. Inserts, updates and deletes all trigger the same full
        /// flush.
        /// </summary>
        public virtual async Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage)
        {
            await ClearCacheAsync();
        }

        public virtual async Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage)
        {
            await ClearCacheAsync();
        }

        public virtual async Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage)
        {
            await ClearCacheAsync();
        }
    }

    /// <summary>
    /// Each subclass below adds no behavior of its own. It exists so that a concrete consumer is
    /// registered for that one entity type.
    /// </summary>
    public class ProductSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<Product>
    {
        public ProductSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductCategorySpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductCategory>
    {
        public ProductCategorySpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductManufacturerSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductManufacturer>
    {
        public ProductManufacturerSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductSpecificationAttributeSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductSpecificationAttribute>
    {
        public ProductSpecificationAttributeSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class SpecificationAttributeSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<SpecificationAttribute>
    {
        public SpecificationAttributeSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class SpecificationAttributeOptionSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<SpecificationAttributeOption>
    {
        public SpecificationAttributeOptionSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductAttributeSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductAttribute>
    {
        public ProductAttributeSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductAttributeMappingSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductAttributeMapping>
    {
        public ProductAttributeMappingSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductAttributeValueSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductAttributeValue>
    {
        public ProductAttributeValueSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    /// <summary>
    /// Changes to categories, manufacturers and vendors also flush the Category, Manufacturer and
    /// Vendor keys, along with all the others.
    /// </summary>
    public class CategorySpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<Category>
    {
        public CategorySpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ManufacturerSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<Manufacturer>
    {
        public ManufacturerSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductTagSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductTag>
    {
        public ProductTagSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class ProductProductTagMappingSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<ProductProductTagMapping>
    {
        public ProductProductTagMappingSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class VendorSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<Vendor>
    {
        public VendorSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    /// <summary>
    /// ACL record and store mapping changes clear the cache as well, so the Authorize.* entries are
    /// rebuilt on their next lookup.
    /// </summary>
    public class AclRecordSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<AclRecord>
    {
        public AclRecordSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    public class StoreMappingSpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<StoreMapping>
    {
        public StoreMappingSpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }

    /// <summary>
    /// Localized property changes flush the cache too, so cached entries are not kept after a
    /// translation changes.
    /// </summary>
    public class LocalizedPropertySpeedFiltersCacheEventConsumer : SpeedFiltersCacheEventConsumer<LocalizedProperty>
    {
        public LocalizedPropertySpeedFiltersCacheEventConsumer(IStaticCacheManager staticCacheManager) : base(staticCacheManager) { }
    }
}
