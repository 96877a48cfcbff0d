// Stand-in for the host's catalog and product model factories: plain models from the store database.
using LinqToDB;
using LinqToDB.Async;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data.DataProviders;
using Nop.Services.Catalog;
using Nop.Services.Seo;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;

namespace Nop.Web.Factories;

public class CatalogModelFactory(CatalogSettings catalogSettings, IPriceFormatter priceFormatter, IUrlRecordService urlRecordService)
    : ICatalogModelFactory, IProductModelFactory
{
    public Task PrepareSortingOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command)
    {
        pagingFilteringModel.AllowProductSorting = catalogSettings.AllowProductSorting;
        command.OrderBy ??= (int)ProductSortingEnum.Position;
        foreach (var sorting in Enum.GetValues<ProductSortingEnum>().Where(s => !catalogSettings.ProductSortingEnumDisabled.Contains((int)s)))
            pagingFilteringModel.AvailableSortOptions.Add(new SelectListItem(CommonHelper.ConvertEnum(sorting.ToString()), ((int)sorting).ToString(), (int)sorting == command.OrderBy));
        return Task.CompletedTask;
    }

    public Task PrepareViewModesAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command)
    {
        // Always true here, unlike the host, which takes it from
        // CatalogSettings.AllowProductViewModeChanging.
        pagingFilteringModel.AllowProductViewModeChanging = true;
        command.ViewMode ??= catalogSettings.DefaultViewMode;
        foreach (var mode in new[] { "grid", "list" })
            pagingFilteringModel.AvailableViewModes.Add(new SelectListItem(mode, mode, mode == command.ViewMode));
        return Task.CompletedTask;
    }

    public Task PreparePageSizeOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command,
        bool allowCustomersToSelectPageSize, string pageSizeOptions, int fixedPageSize)
    {
        var sizes = (pageSizeOptions ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToList();
        pagingFilteringModel.AllowCustomersToSelectPageSize = allowCustomersToSelectPageSize && sizes.Count > 0;
        if (command.PageSize <= 0)
            command.PageSize = pagingFilteringModel.AllowCustomersToSelectPageSize ? sizes[0] : fixedPageSize;
        foreach (var size in sizes)
            pagingFilteringModel.PageSizeOptions.Add(new SelectListItem(size.ToString(), size.ToString(), size == command.PageSize));
        return Task.CompletedTask;
    }

    public async Task<IEnumerable<ProductOverviewModel>> PrepareProductOverviewModelsAsync(IEnumerable<Product> products)
    {
        var models = new List<ProductOverviewModel>();
        // Prices are the raw product prices and every picture is the same default image; the
        // host's factory applies its price calculation and tax and loads the product's own
        // pictures.
        foreach (var product in products)
            models.Add(new ProductOverviewModel
            {
                Id = product.Id,
                Name = product.Name,
                ShortDescription = product.ShortDescription,
                Sku = product.Sku,
                SeName = await urlRecordService.GetSeNameAsync(product),
                ProductType = product.ProductType,
                ProductPrice = new ProductPriceModel
                {
                    Price = await priceFormatter.FormatPriceAsync(product.Price),
                    PriceValue = product.Price,
                    OldPrice = product.OldPrice > 0 ? await priceFormatter.FormatPriceAsync(product.OldPrice) : null
                },
                PictureModels = [new PictureModel { ImageUrl = "/images/default-image.png", Title = product.Name, AlternateText = product.Name }]
            });
        return models;
    }

    public async Task<ProductSpecificationModel> PrepareProductSpecificationModelAsync(Product product)
    {
        // Opens its own SQL Server connection instead of going through the host's specification
        // attribute service, and it does not group rows the way the host does.
        using var db = new MsSqlNopDataProvider().CreateDataConnection();
        var rows = await (from psa in db.GetTable<ProductSpecificationAttribute>()
                          join o in db.GetTable<SpecificationAttributeOption>() on psa.SpecificationAttributeOptionId equals o.Id
                          join a in db.GetTable<SpecificationAttribute>() on o.SpecificationAttributeId equals a.Id
                          where psa.ProductId == product.Id && psa.ShowOnProductPage
                          orderby psa.DisplayOrder
                          select new { Attribute = a.Name, Option = o.Name }).ToListAsync();
        return new ProductSpecificationModel { Groups = rows.Select(r => (r.Attribute, r.Option)).ToList() };
    }
}
