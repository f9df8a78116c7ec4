/*
 * Holds one named configuration value with a default and an optional user override. ValueToUse
 * chooses between them, and changes to the default are reported through INotifyPropertyChanged.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using LanvaTix.Models;

namespace LanvaTix.Models
{
	public class Setting : INotifyPropertyChanged 
	 {
		public string Category = "";
		private string name; 
		private string defaultValue = "";
		/// <summary>
		/// When true, ValueToUse returns UserValue even if it is empty.
		/// </summary>
		public bool UseUserValue;
		public string UserValue = "";
		public bool WasChanged;
		public string scope = "";

		public Setting()
		{
		}
		/// <summary>
		/// Assigns through DefaultValue, so a non-empty default sets WasChanged on construction.
		/// </summary>
		public Setting(string category, string name, string defaultValue)
		{
			this.Category = category;
			this.Name = name;
			this.DefaultValue = defaultValue;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(
			[CallerMemberName] string propertyName = null)
		{
			var changed = PropertyChanged;
			if (changed != null)
				changed.Invoke(this,
					new PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			return this.Name + "=" + this.ValueToUse;
		}
		public string Label()
		{
			return this.Name + " = " + this.ValueToUse;
		}

		public string ValueToUse
		{
			get
			{
				if (this.UseUserValue)
					return this.UserValue;
				else
					return this.DefaultValue;
			}
		}

		/// <summary>
		/// Uses a substring test that ignores case: "Yes" or "TRUE" give true, while "1" gives
		/// false.
		/// </summary>
		public bool BooleanValueToUse()
		{ 
			return (this.ValueToUse.Contains("true", StringComparison.OrdinalIgnoreCase) | ValueToUse.Contains("yes", StringComparison.OrdinalIgnoreCase));
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Only a different value updates the field, sets WasChanged and raises a notification.
		/// </summary>
		public string DefaultValue
		{
			get { return defaultValue; }
			set
			{
				if (this.defaultValue != value)
				{
					this.defaultValue = value;
					this.WasChanged = true;
					OnPropertyChanged("DefaultValue");
				}
			}
		}

	}
}
