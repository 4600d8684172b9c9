using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SOLLETRO.Model
{
	/// <summary>
	/// Base of the models: raises PropertyChanged when a property changes
	/// </summary>
	public abstract class AbstractModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Stores the value and raises PropertyChanged if it changed
		/// </summary>
		protected bool SetField<T>(ref T field, T value, Expression<Func<T>> property)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			OnPropertyChanged(property);
			return true;
		}

		protected void OnPropertyChanged<T>(Expression<Func<T>> property)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(GetPropertyName(property)));
			}
		}

		/// <summary>
		/// Returns the name of the property that the expression reads
		/// </summary>
		public static string GetPropertyName<T>(Expression<Func<T>> property)
		{
			Expression body = property.Body;
			if (body is UnaryExpression)
				body = ((UnaryExpression)body).Operand;

			return ((MemberExpression)body).Member.Name;
		}
	}
}
