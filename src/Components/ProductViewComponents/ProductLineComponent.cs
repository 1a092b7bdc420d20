using Allanor.RecoveryTool.Components.SharedComponents;
using Allanor.RecoveryTool.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Reflection;

namespace Allanor.RecoveryTool.Components.ProductViewComponents
{
    /// <summary>
    /// One row of the products grid. Its cells follow the SortingGrid attributes of ProductVM in
    /// declaration order, with each header's classes, so they line up with the grid's header cells:
    /// the headerless column is the selection checkbox, then one cell per titled column.
    /// </summary>
    public class ProductLineComponent : ComponentBase
    {
        [Parameter]
        public ProductVM Product { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "tr");
            foreach (var propertyInfo in typeof(ProductVM).GetProperties())
            {
                var sortingGridAttribute = propertyInfo.GetCustomAttribute<SortingGridAttribute>();
                if (sortingGridAttribute == null || (sortingGridAttribute.IsVisible && sortingGridAttribute.IsHeaderVisible))
                {
                    builder.OpenElement(1, "td");
                    builder.AddAttribute(2, "class", sortingGridAttribute?.ClassThead);
                    builder.AddContent(3, propertyInfo.GetValue(Product));
                    builder.CloseElement();
                }
                else if (sortingGridAttribute.IsVisible)
                {
                    builder.OpenElement(4, "td");
                    builder.AddAttribute(5, "class", sortingGridAttribute.ClassThead);
                    builder.OpenElement(6, "input");
                    builder.AddAttribute(7, "type", "checkbox");
                    // Bound to the product itself: the page's Select All and the update actions
                    // read the same flag.
                    builder.AddAttribute(8, "checked", BindConverter.FormatValue(Product.IsSelected));
                    builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, value => Product.IsSelected = value, Product.IsSelected));
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
    }
}
