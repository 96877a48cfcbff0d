// Stand-ins for the host's Nop.Core types: written from the plug-in's calls, not the host's code.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        [LinqToDB.Mapping.PrimaryKey, LinqToDB.Mapping.Identity]
        public int Id { get; set; }
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
        bool IsCurrentConnectionSecured();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Customer OriginalCustomerIfImpersonated { get; }
        Task<Language> GetWorkingLanguageAsync();
        Task<Currency> GetWorkingCurrencyAsync();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
        bool HasPreviousPage { get; }
        bool HasNextPage { get; }
    }

    /// <summary>One page of a list, with the total count of the whole list</summary>
    public class PagedList<T> : List<T>, IPagedList<T>
    {
        /// <summary>
        /// The source is added whole, so it must already be one page. nopCommerce's list can also
        /// take a full source with no count and cut the page itself.
        /// </summary>
        public PagedList(IList<T> source, int pageIndex, int pageSize, int totalCount)
        {
            PageIndex = pageIndex;
            PageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount;
            TotalPages = (int)Math.Ceiling(TotalCount / (double)PageSize);
            AddRange(source);
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
        public int TotalPages { get; }
        public bool HasPreviousPage => PageIndex > 0;
        public bool HasNextPage => PageIndex + 1 < TotalPages;
    }

    public static class CommonHelper
    {
        public static T To<T>(object value) => (T)To(value, typeof(T));

        public static object To(object value, Type destinationType)
        {
            if (value == null || destinationType.IsInstanceOfType(value))
                return value;
            // Only the destination type's converter is tried, so a value it cannot convert from,
            // such as an int into an enum, throws NotSupportedException here. nopCommerce's helper
            // also tries the source converter, Enum.ToObject and Convert.ChangeType.
            var converter = TypeDescriptor.GetConverter(destinationType);
            return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>Splits a camel-cased enum name into words</summary>
        public static string ConvertEnum(string str)
        {
            var result = new StringBuilder();
            foreach (var c in str ?? "")
                result.Append(char.IsUpper(c) && result.Length > 0 ? " " + c : c.ToString());
            return result.ToString();
        }
    }

    public static class NopVersion
    {
        public const string CURRENT_VERSION = "4.80";
    }

    public static class MimeTypes
    {
        public const string TextPlain = "text/plain";
    }
}

namespace System.Linq
{
    public static class AsyncIEnumerableExtensions
    {
        /// <summary>Projects each element with an asynchronous selector, one after another</summary>
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>Marks a class whose properties are stored by the setting service</summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key)
    {
        public string Key { get; } = key;
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    /// <summary>An in-memory cache of the process</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new(StringComparer.OrdinalIgnoreCase);

        private static object KeyPart(object parameter) => parameter switch
        {
            null => "null",
            BaseEntity entity => entity.Id,
            string text => text,
            System.Collections.IEnumerable list => string.Join(",", list.Cast<object>().Select(KeyPart)),
            _ => parameter
        };

        private static string Format(string key, object[] parameters) =>
            string.Format(CultureInfo.InvariantCulture, key, parameters.Select(KeyPart).ToArray());

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(Format(cacheKey.Key, cacheKeyParameters));

        /// <summary>
        /// Entries never expire here. nopCommerce's cache keeps each entry only for the key's cache
        /// time.
        /// </summary>
        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            if (result != null)
                _items[key.Key] = result;
            return result;
        }

        public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => GetAsync(key, () => Task.FromResult(acquire()));

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            _items.TryRemove(Format(cacheKey.Key, cacheKeyParameters), out _);
            return Task.CompletedTask;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = Format(prefix, prefixParameters);
            foreach (var key in _items.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                _items.TryRemove(key, out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T>(T entity) where T : BaseEntity
    {
        public T Entity { get; } = entity;
    }

    public class EntityUpdatedEvent<T>(T entity) where T : BaseEntity
    {
        public T Entity { get; } = entity;
    }

    public class EntityDeletedEvent<T>(T entity) where T : BaseEntity
    {
        public T Entity { get; } = entity;
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public class NopEngine
    {
        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>Resolves from the current request's services, or from a fresh scope outside a request</summary>
        public T Resolve<T>() where T : class
        {
            // Outside a request a new scope is created, whereas nopCommerce resolves from the root
            // provider.
            var services = ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices
                ?? ServiceProvider.CreateScope().ServiceProvider;
            return services.GetService<T>();
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; } = new();
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        Task<string> ReadAllTextAsync(string path, Encoding encoding);
    }

    /// <summary>Maps paths under a root folder; '\' and '/' both separate folders</summary>
    public class NopFileProvider(string root) : INopFileProvider
    {
        public string MapPath(string path)
        {
            var relative = (path ?? "").Replace('\\', '/').TrimStart('~').TrimStart('/');
            return Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        public bool FileExists(string filePath) => File.Exists(filePath);

        public Task<string> ReadAllTextAsync(string path, Encoding encoding) => File.ReadAllTextAsync(path, encoding);
    }
}
