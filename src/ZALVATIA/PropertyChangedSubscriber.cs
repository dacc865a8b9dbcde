using System;

namespace ZALVATIA
{
	// Subscribes a handler to one UI property name: Do(action) runs action on every T that raises NotifyPropertyChanged(propertyName).
	public sealed class PropertyChangedSubscriber<T> where T : class
	{
		readonly string propertyName;

		public PropertyChangedSubscriber(string propertyName)
		{
			this.propertyName = propertyName;
		}

		public void Do(Action<T> action)
		{
			UIElement.PropertyChanged.Add(propertyName, sender =>
			{
				T target = sender as T;
				if (target != null)
				{
					action(target);
				}
				return null;
			});
		}
	}
}
