/*
 * Renders an HTML table whose header cells are built by reflection from TItem's public properties,
 * filtered and labelled by SortingGridAttribute, and whose body rows come from the parent's
 * SortingGridRowRender template. Clicking a sortable header records the column and direction and
 * re-sorts Items, either through GetSortedItemsFunc or by ordering on the property's value.
 * Reading CurrentSortedDisplayedItems during render reapplies that sort and then cuts out the
 * current page. When selection is enabled, each parameter update copies IsSelected from the
 * previous items to new items with the same Id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Reflection;

namespace Allanor.RecoveryTool.Components.SharedComponents;

/// <summary>
/// Per-property column settings: header text, whether the column and its header show, a CSS class
/// for the header cell, and whether clicking sorts.
/// </summary>
public class SortingGridAttribute : Attribute
{
	public string ColumnName { get; set; }
	public bool IsHeaderVisible { get; set; }
	public bool IsVisible { get; set; }
	public string ClassThead { get; set; }
	public bool AllowSort { get; set; }
	public int Order { get; set; }

	/// <summary>
	/// By default the column and its header are shown and sortable. Other values are set by name
	/// where the attribute is applied.
	/// </summary>
	public SortingGridAttribute(string name)
	{
		this.ColumnName = name;
		this.IsHeaderVisible = true;
		this.IsVisible = true;
		this.AllowSort = true;
	}
}

/// <summary>
/// Every sort replaces Items with a new sorted sequence, so the value the parent passed is
/// overwritten until the next parameter update.
/// </summary>
public class SortingGrid<TItem> : ComponentBase
{
	/// <summary>
	/// Null until the first header click. While it is empty, RefreshSorting leaves Items untouched.
	/// </summary>
	private string? _currentSortingColumn;
	/// <summary>
	/// True means ascending. A click on a new column sets it true, and each repeat click on the
	/// same column flips it, so clicks go up, down, up.
	/// </summary>
	private bool _isAscendingSortingEnabled;

	[Parameter]
	public IEnumerable<TItem>? Items { get; set; }

	[Parameter]
	public RenderFragment<TItem>? SortingGridRowRender { get; set; }

	[Parameter]
	public string? CssTableClass { get; set; }

	[Parameter]
	public bool IsPagingEnabled { get; set; }

	[Parameter]
	public int CurrentPage { get; set; }

	[Parameter]
	public int PageSize { get; set; }

	/// <summary>
	/// Receives the property name, a flag and the current items, and returns them sorted.
	/// RefreshSorting passes the inverse of _isAscendingSortingEnabled, so the flag is true while a
	/// descending order is current.
	/// </summary>
	[Parameter]
	public Func<string, bool, IEnumerable<TItem>, IEnumerable<TItem>>? GetSortedItemsFunc { get; set; }

	[Parameter]
	public bool IsSelectionEnabled { get; set; }

	[Parameter]
	public bool IsSelectAllEnabled { get; set; }

	[Parameter]
	public bool DoesEndWithActions { get; set; }

	[Parameter]
	public string? CssActionsClass { get; set; }

	[Parameter]
	public EventCallback<bool> OnSelectAllRequested { get; set; }

	[Inject]
	private IStringLocalizer<SortingGrid<TItem>>? _localize { get; set; }

	/// <summary>
	/// Runs after every parameter update, so selection is carried over whenever the parent hands in
	/// a new Items sequence.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		if (IsSelectionEnabled)
		{
			RefreshSelection();
		}
	}

	public IEnumerable<TItem>? CurrentSortedDisplayedItems
	{
		get
		{
			// Reapplies the stored column and direction before paging, because a parameter update
			// brings Items back in the parent's own order.
			RefreshSorting();
			if (!IsPagingEnabled)
			{
				return Items;
			}

			// CurrentPage is zero-based. For example, page 2 with size 10 skips 20 items and shows
			// items 21 to 30. Items stays null until the parent supplies them.
			return Items?
				.Skip(CurrentPage * PageSize)
				.Take(PageSize);
		}
	}
	/// <summary>
	/// Flipped only by the select-all checkbox. The new value goes out through
	/// OnSelectAllRequested, and that handler decides what happens to each item.
	/// </summary>
	public bool IsAllSelected
	{
		get;
		set;
	}
	/// <summary>
	/// Holds the Items seen by the last RefreshSelection that had content. Selection states are
	/// copied from here.
	/// </summary>
	private IEnumerable<TItem>? _oldItems
	{
		get;
		set;
	}

	/// <summary>
	/// Gives the sorted column fa-sort-up when ascending and fa-sort-down when descending. Every
	/// other column gets an empty string, so its span has only the fa class.
	/// </summary>
	private string GetCurrentSortingIcon(string? columnName)
	{
		if (!string.IsNullOrWhiteSpace(columnName))
		{
			if (_currentSortingColumn != columnName)
			{
				return string.Empty;
			}

			if (_isAscendingSortingEnabled)
			{
				return "fa-sort-up";
			}

			return "fa-sort-down";
		}

		return string.Empty;
	}

	private async Task OnSelectAllClicked()
	{
		IsAllSelected = !IsAllSelected;

		await OnSelectAllRequested.InvokeAsync(IsAllSelected);
	}

	public void OnColumnSortingRequested(string? columnName, bool allowSorting)
	{
		// Clicks on columns whose attribute sets AllowSort false still arrive here but change
		// nothing.
		if (!string.IsNullOrWhiteSpace(columnName) & allowSorting)
		{
			if (columnName != _currentSortingColumn)
			{
				if (GetSortedItemsFunc != null)
				{
					Items = GetSortedItemsFunc(columnName, false, Items!);
				}
				else
				{
					// Orders by the property's runtime value boxed as object, so the values must
					// be comparable with each other, such as strings or numbers, or enumerating
					// the result throws.
					Items = Items!.OrderBy(x => x!.GetType().GetProperty(columnName)!.GetValue(x, null));
				}
				_isAscendingSortingEnabled = true;
				_currentSortingColumn = columnName;
			}
			else
			{
				if (GetSortedItemsFunc != null)
				{
					Items = GetSortedItemsFunc(columnName, _isAscendingSortingEnabled, Items!);
				}
				else
				{
					Items = _isAscendingSortingEnabled
							? Items!.OrderBy(x => x!.GetType().GetProperty(columnName)!.GetValue(x, null))
							: Items!.OrderByDescending(x => x!.GetType().GetProperty(columnName)!.GetValue(x, null));
				}

				// The flip comes after the sort. The render then re-sorts through RefreshSorting
				// with the new direction, so the second click on a column ends descending with
				// fa-sort-down.
				_isAscendingSortingEnabled = !_isAscendingSortingEnabled;
			}

			StateHasChanged();
		}
	}

	public void RefreshSelection()
	{
		// Null or empty Items change nothing, and an empty list keeps the previous items for the
		// next comparison.
		if (Items != null && Items.Any())
		{
			if (_oldItems != null && _oldItems.Any())
			{
				// For example, if the old list had Id 7 selected and the parent passes a new
				// object with Id 7, the new one becomes selected. Items not implementing
				// IIsSelectable are skipped, and the first old item with a matching Id wins.
				foreach (var item in Items)
				{
					if (item is IIsSelectable selectableItem)
					{
						foreach (var oldItem in _oldItems)
						{
							if (oldItem is IIsSelectable selectableOldItem && selectableOldItem.Id == selectableItem.Id)
							{
								selectableItem.IsSelected = selectableOldItem.IsSelected;
								break;
							}
						}
					}
				}
			}
			// Saved only after the copy, so the next parameter update compares against this set.
			_oldItems = Items;
		}
	}

	public void RefreshSorting()
	{
		// Until a column has been chosen, Items keeps the order the parent gave.
		if (Items != null && Items.Any() && !string.IsNullOrEmpty(_currentSortingColumn))
		{
			if (GetSortedItemsFunc != null)
			{
				Items = GetSortedItemsFunc(_currentSortingColumn, !_isAscendingSortingEnabled, Items);
				return;
			}
			if (_isAscendingSortingEnabled)
			{
				Items = Items.OrderBy(x => x!.GetType().GetProperty(_currentSortingColumn)!.GetValue(x, null));
			}
			else
			{
				Items = Items!.OrderByDescending(x => x!.GetType().GetProperty(_currentSortingColumn)!.GetValue(x, null));
			}
		}
	}

	private PropertyInfo[] GetItemPropertyInfos()
	{
		return typeof(TItem).GetProperties();
	}

	private SortingGridAttribute? GetItemSortingGridAttribute(PropertyInfo? propertyInfo)
	{
		return propertyInfo!.GetCustomAttribute<SortingGridAttribute>();
	}

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "table-responsive");
		builder.OpenElement(2, "table");
		builder.AddAttribute(3, "class", "table table-hover mb-0 " + CssTableClass);
		builder.OpenElement(4, "thead");
		builder.AddAttribute(5, "class", "table-light no-wrap text-truncate");
		builder.OpenElement(6, "tr");
		if (IsSelectAllEnabled)
		{
			builder.OpenElement(7, "th");
			builder.AddAttribute(8, "class", "linemode-coche");
			builder.AddAttribute(9, "style", "padding-bottom:4px;");
			builder.OpenElement(10, "input");
			builder.AddAttribute(11, "id", "selectAllCheckbox");
			builder.AddAttribute(12, "style", "margin-top:10px");
			builder.AddAttribute(13, "type", "checkbox");
			builder.AddAttribute(14, "checked", IsAllSelected);
			builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectAllClicked));
			// Keeps the checkbox click from bubbling up to the header row.
			builder.AddEventStopPropagationAttribute(16, "onclick", true);
			builder.CloseElement();
			builder.AddMarkupContent(17, "\r\n                        ");
			builder.OpenElement(18, "label");
			builder.AddAttribute(19, "for", "selectAllCheckbox");
			builder.AddContent(20, _localize!["Select All"]);
			builder.CloseElement();
			builder.CloseElement();
		}
		// Columns appear in the order GetProperties returns. A property without the attribute, or
		// with an empty ColumnName, becomes a sortable column titled with the literal text Name.
		foreach (var propertyInfo in GetItemPropertyInfos())
		{
			var sortingGridAttribute = GetItemSortingGridAttribute(propertyInfo);
			if (sortingGridAttribute == null || (sortingGridAttribute.IsVisible && sortingGridAttribute.IsHeaderVisible))
			{
				var allowSort = sortingGridAttribute?.AllowSort ?? true;
				builder.OpenElement(21, "th");
				// Each foreach iteration has its own propertyInfo and allowSort, so every header's
				// handler sorts by its own property.
				builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnColumnSortingRequested(propertyInfo.Name, allowSort)));
				builder.AddAttribute(23, "class", sortingGridAttribute?.ClassThead + " " + (allowSort ? "pointer" : ""));
				builder.AddContent(24, string.IsNullOrEmpty(sortingGridAttribute?.ColumnName) ? "Name" : sortingGridAttribute.ColumnName);
				builder.AddMarkupContent(25, "\r\n                            ");
				builder.OpenElement(26, "span");
				builder.AddAttribute(27, "class", "fa " + GetCurrentSortingIcon(propertyInfo.Name));
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (sortingGridAttribute != null && sortingGridAttribute.IsVisible && !sortingGridAttribute.IsHeaderVisible)
			{
				// A visible column with a hidden header still gets an empty cell carrying its
				// class, but no click handler.
				builder.OpenElement(28, "th");
				builder.AddAttribute(29, "class", sortingGridAttribute.ClassThead);
				builder.CloseElement();
			}
		}
		// Adds an empty trailing header cell for a column of row actions.
		if (DoesEndWithActions)
		{
			builder.OpenElement(30, "th");
			builder.AddAttribute(31, "class", CssActionsClass);
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(32, "\r\n        ");
		builder.OpenElement(33, "tbody");
		// Reading this property sorts Items and takes the current page, so the body reflects the
		// latest header click.
		foreach (var item in CurrentSortedDisplayedItems ?? Enumerable.Empty<TItem>())
		{
			// The parent's template is needed whenever there is at least one item to show.
			builder.AddContent(34, SortingGridRowRender!(item));
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}
