// Stand-ins for the host's Nop.Services types: the members that the plug-in calls. Catalog data is read from
// the store database through linq2db; what the stand-in store does not hold (pictures, reviews, tier prices,
// taxes, discounts) is answered as a store without them would answer.
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Data.DataProviders;
using Nop.Web.Areas.Admin.Models.Common;

namespace Nop.Services
{
    internal static class Db
    {
        public static DataConnection Open() => new MsSqlNopDataProvider().CreateDataConnection();
    }

    public static class EnumExtensions
    {
        /// <summary>A select list of the enum's values (value = number, text = the value's name in words)</summary>
        public static Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct, Enum
        {
            // Names come from the enum's own value names and are not localized, unlike
            // nopCommerce, which looks up a locale resource for each value.
            var items = Enum.GetValues<TEnum>().Select(e => new { Id = Convert.ToInt32(e), Name = CommonHelper.ConvertEnum(e.ToString()) });
            return Task.FromResult(new SelectList(items, "Id", "Name", markCurrentAsSelected ? Convert.ToInt32(enumObj) : null));
        }
    }
}

namespace Nop.Services.Configuration
{
    using LinqToDB;
    using LinqToDB.Async;

    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task ClearCacheAsync();
    }

    /// <summary>Stores each property of a settings class as a row "class.property" per store. It reads and writes
    /// synchronously, so that callers that wait on it while the host builds a service do not block each other.</summary>
    public class SettingService : ISettingService
    {
        private static string Key(Type type, string property) => (type.Name + "." + property).ToLowerInvariant();

        private static string Property<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            ((MemberExpression)keySelector.Body).Member.Name;

        /// <summary>Properties that are kept as text: those with a converter from text, and lists of them</summary>
        private static bool Storable(System.Reflection.PropertyInfo property) => property.CanRead && property.CanWrite &&
            (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>)
                || System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType).CanConvertFrom(typeof(string)));

        private static object FromString(string value, Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var item in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    list.Add(CommonHelper.To(item, type.GetGenericArguments()[0]));
                return list;
            }
            return CommonHelper.To(value, type);
        }

        private static string ToText(object value) => value is System.Collections.IEnumerable list and not string
            ? string.Join(",", list.Cast<object>())
            : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        private static Setting Find(string key, int storeId, bool loadShared)
        {
            using var db = Db.Open();
            var settings = db.GetTable<Setting>().Where(s => s.Name == key && (s.StoreId == storeId || (loadShared && s.StoreId == 0))).ToList();
            return settings.OrderByDescending(s => s.StoreId).FirstOrDefault();
        }

        private static void Set(string key, object value, int storeId)
        {
            using var db = Db.Open();
            var text = ToText(value);
            if (db.GetTable<Setting>().Where(s => s.Name == key && s.StoreId == storeId).Set(s => s.Value, text).Update() == 0)
                db.Insert(new Setting { Name = key, Value = text, StoreId = storeId });
        }

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

        public Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            using var db = Db.Open();
            var prefix = type.Name.ToLowerInvariant() + ".";
            var rows = db.GetTable<Setting>().Where(s => s.Name.StartsWith(prefix) && (s.StoreId == storeId || s.StoreId == 0)).ToList();
            foreach (var property in type.GetProperties().Where(Storable))
            {
                var row = rows.Where(s => s.Name == Key(type, property.Name)).OrderByDescending(s => s.StoreId).FirstOrDefault();
                if (row != null)
                    property.SetValue(settings, FromString(row.Value, property.PropertyType));
            }
            return Task.FromResult(settings);
        }

        public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(Storable))
                Set(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
            return Task.CompletedTask;
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            Set(Key(typeof(T), Property(keySelector)), keySelector.Compile()(settings), storeId);
            return Task.CompletedTask;
        }

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
            {
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
                return;
            }
            using var db = Db.Open();
            var key = Key(typeof(T), Property(keySelector));
            db.GetTable<Setting>().Where(s => s.Name == key && s.StoreId == storeId).Delete();
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
        {
            return Task.FromResult(Find(Key(typeof(T), Property(keySelector)), storeId, false) != null);
        }

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var keys = typeof(T).GetProperties().Select(p => Key(typeof(T), p.Name)).ToList();
            using var db = Db.Open();
            db.GetTable<Setting>().Where(s => keys.Contains(s.Name)).Delete();
            return Task.CompletedTask;
        }

        public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            if (string.IsNullOrEmpty(key))
                return Task.FromResult(defaultValue);
            var setting = Find(key.Trim().ToLowerInvariant(), storeId, loadSharedValueIfNotFound);
            return Task.FromResult(setting == null ? defaultValue : (T)FromString(setting.Value, typeof(T)));
        }

        /// <summary>Settings are read from the database each time: there is no cache to clear</summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    using LinqToDB;
    using LinqToDB.Async;

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null)
            where TEntity : BaseEntity, ILocalizedEntity;
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    }

    /// <summary>Resource strings and localized properties from the store database</summary>
    public class LocalizationService(IWorkContext workContext) : ILocalizationService
    {
        public async Task<string> GetResourceAsync(string resourceKey) =>
            await GetResourceAsync(resourceKey, (await workContext.GetWorkingLanguageAsync()).Id);

        public async Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            // The key is only trimmed, not lower-cased, and logIfNotFound is ignored. nopCommerce
            // lower-cases the key before the lookup and logs a warning when a resource is missing.
            var key = (resourceKey ?? "").Trim();
            using var db = Db.Open();
            var value = await db.GetTable<LocaleStringResource>().Where(r => r.LanguageId == languageId && r.ResourceName == key)
                .Select(r => r.ResourceValue).FirstOrDefaultAsync();
            if (value != null)
                return value;
            if (!string.IsNullOrEmpty(defaultValue))
                return defaultValue;
            return returnEmptyIfNotFound ? "" : key;
        }

        public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null)
            where TEntity : BaseEntity, ILocalizedEntity
        {
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var group = typeof(TEntity).Name;
            var language = languageId ?? (await workContext.GetWorkingLanguageAsync()).Id;
            using var db = Db.Open();
            var value = await db.GetTable<LocalizedProperty>()
                .Where(p => p.EntityId == entity.Id && p.LanguageId == language && p.LocaleKeyGroup == group && p.LocaleKey == key)
                .Select(p => p.LocaleValue).FirstOrDefaultAsync();
            return string.IsNullOrEmpty(value) ? keySelector.Compile()(entity) : CommonHelper.To<TPropType>(value);
        }

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            using var db = Db.Open();
            var languages = languageId.HasValue ? [languageId.Value] : await db.GetTable<Language>().Select(l => l.Id).ToListAsync();
            foreach (var language in languages)
                foreach (var (name, value) in resources)
                {
                    if (await db.GetTable<LocaleStringResource>().Where(r => r.LanguageId == language && r.ResourceName == name).Set(r => r.ResourceValue, value).UpdateAsync() == 0)
                        await db.InsertAsync(new LocaleStringResource { LanguageId = language, ResourceName = name, ResourceValue = value });
                }
        }

        public async Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
        {
            using var db = Db.Open();
            await db.GetTable<LocaleStringResource>().Where(r => resourceNames.Contains(r.ResourceName) && (languageId == null || r.LanguageId == languageId)).DeleteAsync();
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            using var db = Db.Open();
            await db.GetTable<LocaleStringResource>().Where(r => r.ResourceName.StartsWith(resourceNamePrefix) && (languageId == null || r.LanguageId == languageId)).DeleteAsync();
        }
    }
}

namespace Nop.Services.Catalog
{
    using LinqToDB;
    using LinqToDB.Async;

    public interface ICategoryService
    {
        Task<Category> GetCategoryByIdAsync(int categoryId);
    }

    public interface IManufacturerService
    {
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    }

    public interface ISpecificationAttributeService
    {
        Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId);
        Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOption);
        Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsByIdsAsync(int[] specificationAttributeOptionIds);
    }

    public interface IProductService
    {
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, int warehouseId = 0, ProductType? productType = null,
            bool visibleIndividuallyOnly = false, bool excludeFeaturedProducts = false, string keywords = null,
            IList<SpecificationAttributeOption> filteredSpecOptions = null, ProductSortingEnum orderBy = ProductSortingEnum.Position);
        Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store);
        Task<decimal?> GetBaseProductPriceAsync(Product product, decimal productPrice);
    }

    public interface IProductReviewService
    {
        Task<IList<ProductReview>> GetAllProductReviewsAsync(int customerId, bool? approved, int storeId = 0, int productId = 0);
        Task<bool> CanAddReviewAsync(int productId, int storeId = 0);
    }

    public interface IPriceCalculationService
    {
        Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<int> appliedDiscountIds)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = 0, bool includeDiscounts = true, int quantity = 1);
    }

    public interface IPriceFormatter
    {
        Task<string> FormatPriceAsync(decimal price);
        Task<string> FormatRentalProductPeriodAsync(Product product, string price);
        Task<string> FormatBasePriceAsync(Product product, decimal? productPrice);
    }

    public class CatalogService : ICategoryService, IManufacturerService, ISpecificationAttributeService, Nop.Services.Vendors.IVendorService
    {
        private static async Task<T> ByIdAsync<T>(int id) where T : BaseEntity
        {
            using var db = Db.Open();
            return id == 0 ? null : await db.GetTable<T>().FirstOrDefaultAsync(e => e.Id == id);
        }

        public Task<Category> GetCategoryByIdAsync(int categoryId) => ByIdAsync<Category>(categoryId);

        public Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => ByIdAsync<Manufacturer>(manufacturerId);

        public Task<Vendor> GetVendorByIdAsync(int vendorId) => ByIdAsync<Vendor>(vendorId);

        public Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId) => ByIdAsync<SpecificationAttribute>(specificationAttributeId);

        public Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOption) => ByIdAsync<SpecificationAttributeOption>(specificationAttributeOption);

        public async Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsByIdsAsync(int[] specificationAttributeOptionIds)
        {
            using var db = Db.Open();
            return await db.GetTable<SpecificationAttributeOption>().Where(o => specificationAttributeOptionIds.Contains(o.Id)).ToListAsync();
        }
    }

    /// <summary>Published products from the store database that the current customer's roles may see; a store
    /// with no tier prices, reviews or base prices</summary>
    public class ProductService(IWorkContext workContext, Nop.Services.Customers.ICustomerService customerService)
        : IProductService, IProductReviewService, IPriceCalculationService
    {
        /// <summary>
        /// warehouseId is accepted but never filters the query, unlike nopCommerce, which limits
        /// the result to products stocked in that warehouse.
        /// </summary>
        public async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, int warehouseId = 0, ProductType? productType = null,
            bool visibleIndividuallyOnly = false, bool excludeFeaturedProducts = false, string keywords = null,
            IList<SpecificationAttributeOption> filteredSpecOptions = null, ProductSortingEnum orderBy = ProductSortingEnum.Position)
        {
            var roleIds = await customerService.GetCustomerRoleIdsAsync(await workContext.GetCurrentCustomerAsync());
            using var db = Db.Open();
            var query = db.GetTable<Product>().Where(p => p.Published && !p.Deleted && (!visibleIndividuallyOnly || p.VisibleIndividually)
                && (!p.SubjectToAcl || db.GetTable<Nop.Core.Domain.Security.AclRecord>().Any(a => a.EntityName == "Product" && a.EntityId == p.Id && roleIds.Contains(a.CustomerRoleId))));
            if (categoryIds?.Count > 0)
                query = query.Where(p => db.GetTable<ProductCategory>().Any(pc => pc.ProductId == p.Id && categoryIds.Contains(pc.CategoryId) && (!excludeFeaturedProducts || !pc.IsFeaturedProduct)));
            if (manufacturerIds?.Count > 0)
                query = query.Where(p => db.GetTable<ProductManufacturer>().Any(pm => pm.ProductId == p.Id && manufacturerIds.Contains(pm.ManufacturerId) && (!excludeFeaturedProducts || !pm.IsFeaturedProduct)));
            if (vendorId > 0)
                query = query.Where(p => p.VendorId == vendorId);
            if (productType.HasValue)
                query = query.Where(p => p.ProductTypeId == (int)productType.Value);
            if (storeId > 0)
                query = query.Where(p => !p.LimitedToStores || db.GetTable<StoreMapping>().Any(sm => sm.EntityName == "Product" && sm.EntityId == p.Id && sm.StoreId == storeId));
            if (!string.IsNullOrWhiteSpace(keywords))
                query = query.Where(p => p.Name.Contains(keywords) || p.Sku == keywords);
            foreach (var group in (filteredSpecOptions ?? []).GroupBy(o => o.SpecificationAttributeId))
            {
                var optionIds = group.Select(o => o.Id).ToList();
                query = query.Where(p => db.GetTable<ProductSpecificationAttribute>().Any(psa => psa.ProductId == p.Id && psa.AllowFiltering && optionIds.Contains(psa.SpecificationAttributeOptionId)));
            }
            query = orderBy switch
            {
                ProductSortingEnum.NameAsc => query.OrderBy(p => p.Name),
                ProductSortingEnum.NameDesc => query.OrderByDescending(p => p.Name),
                ProductSortingEnum.PriceAsc => query.OrderBy(p => p.Price),
                ProductSortingEnum.PriceDesc => query.OrderByDescending(p => p.Price),
                ProductSortingEnum.CreatedOn => query.OrderByDescending(p => p.CreatedOnUtc),
                _ => query.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id)
            };
            var total = await query.CountAsync();
            var products = await query.Skip(pageIndex * pageSize).Take(pageSize).ToListAsync();
            return new PagedList<Product>(products, pageIndex, pageSize, total);
        }

        public Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store) => Task.FromResult<IList<TierPrice>>(new List<TierPrice>());

        public Task<decimal?> GetBaseProductPriceAsync(Product product, decimal productPrice) => Task.FromResult<decimal?>(null);

        public Task<IList<ProductReview>> GetAllProductReviewsAsync(int customerId, bool? approved, int storeId = 0, int productId = 0) =>
            Task.FromResult<IList<ProductReview>>(new List<ProductReview>());

        /// <summary>
        /// Always true. nopCommerce returns false when one review per product is required and the
        /// customer has already reviewed it.
        /// </summary>
        public Task<bool> CanAddReviewAsync(int productId, int storeId = 0) => Task.FromResult(true);

        /// <summary>
        /// The result is the product's price plus the charge, with no discount. Customer, store,
        /// quantity and includeDiscounts are ignored, whereas nopCommerce applies special prices,
        /// tier prices and discounts.
        /// </summary>
        public Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<int> appliedDiscountIds)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = 0, bool includeDiscounts = true, int quantity = 1) =>
            Task.FromResult((product.Price + additionalCharge, product.Price + additionalCharge, 0m, new List<int>()));
    }

    public class PriceFormatter : IPriceFormatter
    {
        /// <summary>
        /// Always formats with the en-US currency pattern, e.g. 12.5 gives "$12.50". nopCommerce
        /// formats with the working currency and its custom format.
        /// </summary>
        public Task<string> FormatPriceAsync(decimal price) => Task.FromResult(price.ToString("C", new CultureInfo("en-US")));

        /// <summary>
        /// Returns the price unchanged even for rental products. nopCommerce appends the rental
        /// period to rental products' prices.
        /// </summary>
        public Task<string> FormatRentalProductPeriodAsync(Product product, string price) => Task.FromResult(price);

        /// <summary>
        /// Never checks whether base price is enabled on the product and adds no unit text.
        /// nopCommerce returns null when base price is off, else "price per amount unit".
        /// </summary>
        public async Task<string> FormatBasePriceAsync(Product product, decimal? productPrice) =>
            productPrice.HasValue ? await FormatPriceAsync(productPrice.Value) : null;
    }
}

namespace Nop.Services.Vendors
{
    public interface IVendorService
    {
        Task<Vendor> GetVendorByIdAsync(int vendorId);
    }

}

namespace Nop.Services.Seo
{
    using LinqToDB;
    using LinqToDB.Async;

    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where T : BaseEntity, ISlugSupported;
    }

    public class UrlRecordService(IWorkContext workContext) : IUrlRecordService
    {
        /// <summary>The active search-engine name in the language, else the default one</summary>
        public async Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where T : BaseEntity, ISlugSupported
        {
            var language = languageId ?? (await workContext.GetWorkingLanguageAsync()).Id;
            var entityName = typeof(T).Name;
            using var db = Db.Open();
            var records = await db.GetTable<UrlRecord>().Where(r => r.EntityId == entity.Id && r.EntityName == entityName && r.IsActive).ToListAsync();
            var record = records.FirstOrDefault(r => r.LanguageId == language) ?? (returnDefaultValue ? records.FirstOrDefault(r => r.LanguageId == 0) : null);
            return record?.Slug ?? "";
        }
    }
}

namespace Nop.Services.Customers
{
    using LinqToDB;
    using LinqToDB.Async;

    public interface ICustomerService
    {
        Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false);
    }

    public class CustomerService : ICustomerService
    {
        public async Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false)
        {
            using var db = Db.Open();
            // showHidden is ignored, so inactive roles are counted too. nopCommerce leaves out
            // inactive roles unless showHidden is true.
            return await db.GetTable<CustomerCustomerRoleMapping>().Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToArrayAsync();
        }
    }
}

namespace Nop.Services.Stores
{
    using LinqToDB;
    using LinqToDB.Async;

    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    /// <summary>Reads synchronously, like the setting service</summary>
    public class StoreService : IStoreService
    {
        public Task<IList<Store>> GetAllStoresAsync()
        {
            using var db = Db.Open();
            return Task.FromResult<IList<Store>>(db.GetTable<Store>().OrderBy(s => s.Id).ToList());
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
        Task<decimal> ConvertToPrimaryStoreCurrencyAsync(decimal amount, Currency sourceCurrency);
    }

    public class CurrencyService : ICurrencyService
    {
        public Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency) => Task.FromResult(amount * targetCurrency.Rate);

        public Task<decimal> ConvertToPrimaryStoreCurrencyAsync(decimal amount, Currency sourceCurrency) => Task.FromResult(amount / sourceCurrency.Rate);
    }
}

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price);
    }

    /// <summary>A store whose prices include no tax</summary>
    public class TaxService : ITaxService
    {
        public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price) => Task.FromResult((price, 0m));
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);
        Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true);
    }

    /// <summary>A store with no product pictures: every product shows the default image</summary>
    public class PictureService : IPictureService
    {
        public Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0) => Task.FromResult<IList<Picture>>(new List<Picture>());

        public Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true) =>
            Task.FromResult((picture == null ? "/images/default-image.png" : $"/images/{picture.Id}_{targetSize}.png", picture));
    }
}

namespace Nop.Services.Security
{
    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    /// <summary>There is no sign-in in the stand-in host: every permission is granted</summary>
    public class PermissionService : IPermissionService
    {
        public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(true);
    }

    public static class StandardPermissionProvider
    {
        public const string ManageSettings = "ManageSettings";
    }

    public static class StandardPermission
    {
        public static class PublicStore
        {
            public const string DISPLAY_PRICES = "DisplayPrices";
            public const string ENABLE_SHOPPING_CART = "EnableShoppingCart";
            public const string ENABLE_WISHLIST = "EnableWishlist";
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class DefaultLogger(Microsoft.Extensions.Logging.ILogger<DefaultLogger> logger) : ILogger
    {
        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
        {
            // Written through ASP.NET Core logging rather than to the store's log table, and
            // customer is ignored.
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Keeps the notices until the next admin page takes them</summary>
    public class NotificationService : INotificationService
    {
        private readonly ConcurrentQueue<(bool Success, string Message)> _notices = new();

        public void SuccessNotification(string message, bool encode = true) => _notices.Enqueue((true, encode ? System.Net.WebUtility.HtmlEncode(message) : message));

        public void ErrorNotification(string message, bool encode = true) => _notices.Enqueue((false, encode ? System.Net.WebUtility.HtmlEncode(message) : message));

        public IList<(bool Success, string Message)> TakeAll()
        {
            var notices = new List<(bool, string)>();
            while (_notices.TryDequeue(out var notice))
                notices.Add(notice);
            return notices;
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>Calls every registered consumer of the event</summary>
    public class EventPublisher(IServiceProvider serviceProvider) : IEventPublisher
    {
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            // An exception from one consumer stops the loop and reaches the caller. nopCommerce
            // catches and logs each consumer's exception and goes on to the next one.
            foreach (var consumer in serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string Group { get; set; }
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public interface IMiscPlugin : IPlugin
    {
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    using Nop.Services.Plugins;

    public interface IWidgetPlugin : IPlugin
    {
        bool HideInWidgetList { get; }
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
    }
}

namespace Nop.Services.Themes
{
    public interface IThemeContext
    {
        Task<string> GetWorkingThemeNameAsync();
    }

    /// <summary>The stand-in store has one theme</summary>
    public class ThemeContext : IThemeContext
    {
        public Task<string> GetWorkingThemeNameAsync() => Task.FromResult("DefaultClean");
    }
}

namespace Nop.Services.Common
{
    /// <summary>Published when the admin warnings page is built; consumers add their warnings</summary>
    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}
