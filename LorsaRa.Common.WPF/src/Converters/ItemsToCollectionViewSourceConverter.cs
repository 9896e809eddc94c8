/*
 * Builds a new CollectionViewSource over the items in values[0]. When values[1] holds a template
 * view, the new source takes the template's culture, filter, grouping, sorting and custom sort.
 * The template can be a CollectionViewSource, whose View is used, or an ICollectionView. The
 * parameter decides whether the new source itself or its view is returned.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 项到集合视图源的转换器。
	/// </summary>
	public class ItemsToCollectionViewSourceConverter : IMultiValueConverter
	{
		#region IMultiValueConverter 成员

		/// <summary>
		/// 类型转换。
		/// </summary>
		/// <param name="values">等待转换的对象。</param>
		/// <param name="targetType">转换后对像的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>转换后的对象。</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// At least two bound values are read. The first is the item source and the second is
			// the template.
			object source = values[0];
			CollectionViewSource sourceView = values[1] as CollectionViewSource;
			System.ComponentModel.ICollectionView viewTemplate;
			if (sourceView != null)
			{
				viewTemplate = sourceView.View;
			}
			else
			{
				viewTemplate = values[1] as System.ComponentModel.ICollectionView;
			}
			// Convert.ToBoolean gives false for a null parameter and true for "True", so with no
			// parameter the CollectionViewSource is returned.
			bool returnView = System.Convert.ToBoolean(parameter);

			CollectionViewSource resultView = new CollectionViewSource()
			{
				Source = source
			};
			if (viewTemplate != null)
			{
				//复制属性
				resultView.Culture = viewTemplate.Culture;
				// When the template has no filter every item is accepted.
				resultView.Filter += (sender, e) =>
				{
					// The template's Filter is read each time an item is tested, so a filter set
					// on the template later still applies when the new view refreshes.
					e.Accepted = viewTemplate.Filter == null 
						|| viewTemplate.Filter(e.Item);
				};
				resultView.GroupDescriptions.Add(viewTemplate.GroupDescriptions);
				resultView.SortDescriptions.Add(viewTemplate.SortDescriptions);
				//复制自定义排序
				if (viewTemplate is System.Windows.Data.ListCollectionView
					&& resultView.View is ListCollectionView)
				{
					// The custom comparer is copied only when both the template and the new view
					// are ListCollectionView, which depends on the type of the source items.
					var comparer = (viewTemplate as ListCollectionView).CustomSort;
					if (comparer != null)
					{
						(resultView.View as ListCollectionView).CustomSort = comparer;
					}
				}
			}
			// True returns the ICollectionView, ready to use as items for a list; otherwise the
			// caller receives the CollectionViewSource.
			if (returnView)
			{
				return resultView.View;
			}
			return resultView;
		}

		/// <summary>
		/// 后向类型转换。
		/// </summary>
		/// <param name="value">转换目标对象。</param>
		/// <param name="targetTypes">原始目标对象的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>反转换后的对象。</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion

		/// <summary>
		/// 类的唯一实例。
		/// </summary>
		public readonly static ItemsToCollectionViewSourceConverter Instance = new ItemsToCollectionViewSourceConverter();
	}
}
