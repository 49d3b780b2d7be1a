/*
 * A menu entry that edits one settings property through reflection, with a ModeAttribute
 * describing how to show and step that property. The display text is the attribute name, or else
 * the property name, followed by the current value formatted for its mode type. Change toggles or
 * steps the value within the attribute's Minimum, Maximum and Interval, writes it back and passes
 * the settings object to the change callback. In trial mode, Change leaves the value alone and
 * offers a purchase dialog instead. SetupValues, called from the constructor, sets the attribute's
 * range for enumerations to 0 through the member count minus one.
 */
using System;
using System.Linq;
using System.Reflection;
using Quaronix.Flex.Menu;
using Quaronix.Flex.Helpers;
using Microsoft.Xna.Framework.GamerServices;

namespace Quaronix.Flex.GameModes
{
	public class AutoSettingMenuItem : IMenuItem
	{
		private ModeAttribute modeAttribute;
		private PropertyInfo property;
		private string[] values;

		private object settings;
		private Action<Object> changeEvent;

		public AutoSettingMenuItem(PropertyInfo property, ModeAttribute modeAttribute, Object settings, Action<Object> changeEvent)
		{
			this.property = property;
			this.modeAttribute = modeAttribute;

			this.settings = settings;
			this.changeEvent = changeEvent;

			SetupValues();
		}

		public void SetupValues()
		{
			// The enum list comes from the runtime type of the current value, so the property must
			// hold a non-null value when the item is built. Because Change steps enums by their
			// int value, this range matches the members only when their values run from zero
			// without gaps.
			if (ModeType.Enumeration == modeAttribute.Type)
			{
					values = EnumHelpers.GetEnumValues(CurrentValue.GetType()).Cast<Object>().Select(o => o.ToString()).ToArray();

					modeAttribute.Minimum = 0;
					modeAttribute.Maximum = values.Length - 1;
					modeAttribute.Interval = 1;
			}

			if (values != null)
			{
				modeAttribute.Minimum = 0;
				modeAttribute.Maximum = values.Length - 1;
				modeAttribute.Interval = 1;
			}
		}

		private Object CurrentValue
		{
			get
			{
				return property.GetValue(settings, null);
			}
		}

		#region IMenuItem Members

		public string Category
		{
			get { return modeAttribute.Category; }
		}

		public string DisplayValue
		{
			get
			{
				// For example, a Name of "Speed" with a value of 5 shows "Speed [5]".
				return (modeAttribute.Name ?? property.Name) + " [" + GetValue() + "]";
			}
		}

		/// <summary>
		/// Special things like CheckBox could return an empty string.
		/// </summary>
		public string MenuIcon
		{
			get { return String.Empty; }
		}

		public string Description
		{
			get { return modeAttribute.Description; }
		}

		private string GetValue()
		{
			switch (modeAttribute.Type)
			{
				case ModeType.Int32Special:
					// When the value equals SpecialValue, SpecialText is shown in place of the
					// number.
					if ((int)CurrentValue != modeAttribute.SpecialValue)
					{
						return CurrentValue.ToString();
					}
					return modeAttribute.SpecialText;
				case ModeType.Int32:
					return CurrentValue.ToString();
				case ModeType.CheckBox:
					if ((bool)CurrentValue)
					{
						return "Yes";
					}
					return "No";
				case ModeType.TimeSpanMilliseconds:
					// For example, a 250 ms TimeSpan shows "250ms".
					return ((TimeSpan)CurrentValue).TotalMilliseconds.ToString() + "ms";
				case ModeType.Enumeration:
					Type enumType = CurrentValue.GetType();
					FieldInfo fieldInfo = enumType.GetField(CurrentValue.ToString());
					// If the enum member carries a NameAttribute, that name is used as the label;
					// otherwise the member's own name is shown.
					Object[] nameAttributes = fieldInfo.GetCustomAttributes(typeof(NameAttribute), false);
					if (nameAttributes.Length > 0)
					{
						return ((NameAttribute)nameAttributes[0]).Name;
					}
					return CurrentValue.ToString();
				case ModeType.Unknown:
				default:
					return "Can't get value for " + modeAttribute.Type;
			}
		}

		public IMenu Change(bool isPositive)
		{
			// Each while(Guide.IsVisible) spins until any open Guide screen has closed before the
			// next Guide call is made.
			if(Guide.IsTrialMode)
			{
				while(Guide.IsVisible);
				string title = "Purchase now?";
				string message = "Customizing game options is only available in the full version of the game. Would you like to purchase now?";
				string[] buttons = new string[] { "Yes", "No" };
				Guide.BeginShowMessageBox(title, message, buttons, 0, MessageBoxIcon.None, asyncResult =>
				{
					int? result = Guide.EndShowMessageBox(asyncResult);
					// Button 0 is "Yes". A dismissed box (null) or "No" does nothing.
					if (result == 0)
					{
						try
						{
							while(Guide.IsVisible);
							// The first input with a PlayerIndex of at least zero opens the
							// marketplace. If there is none, the thrown exception is shown in the
							// error box, as is any failure from ShowMarketplace.
							Input liveInput = App.Instance.ActiveInputs.FirstOrDefault(pad => pad.PlayerIndex >= 0);
							if (liveInput == null)
							{
								throw new Exception("No Live accounts could be found. Try using a gamepad.");
							}
							Guide.ShowMarketplace(liveInput.PlayerIndex);
						}
						catch (Exception ex)
						{
							while(Guide.IsVisible);
							Guide.BeginShowMessageBox("Could not show marketplace", ex.Message, new string[] { "OK" }, 0, MessageBoxIcon.Error, null, null);
						}
					}

				}, null);
			}
			else
			{
				switch (modeAttribute.Type)
				{
					case ModeType.CheckBox:
						// A checkbox ignores isPositive and simply flips.
						property.SetValue(settings, !(bool)CurrentValue, null);
						break;
					case ModeType.TimeSpanMilliseconds:
						// The time is truncated to whole milliseconds and then stepped like an
						// int, so Interval and the range are in milliseconds.
						int milliseconds = (int)((TimeSpan)CurrentValue).TotalMilliseconds;
						int newTime = NewValue(milliseconds, isPositive);
						property.SetValue(settings, TimeSpan.FromMilliseconds(newTime), null);
						break;
					case ModeType.Int32:
					case ModeType.Int32Special:
						int newVal = NewValue((int)CurrentValue, isPositive);
						property.SetValue(settings, newVal, null);
						break;
					case ModeType.Enumeration:
						int newEnumVal = NewValue((int)CurrentValue, isPositive);
						property.SetValue(settings, newEnumVal, null);
						break;
					case ModeType.Unknown:
					default:
						throw new NotImplementedException("Can't set value for " + modeAttribute.Type);
				}

				// The callback runs after every successful write and receives the settings object
				// that was changed.
				if (changeEvent != null)
				{
					changeEvent(settings);
				}
			}
			return null;
		}

		public int NewValue(int oldValue, bool isPositive)
		{
			return NewValue(oldValue, isPositive, modeAttribute.Minimum, modeAttribute.Maximum, modeAttribute.Interval);
		}

		/// <summary>
		/// Moves by one interval, clamped to [minimum, maximum]. If the clamp leaves the value
		/// unchanged, it wraps to the opposite end. With a range of 0 to 10 and an interval of 2: 9
		/// going up becomes 11, clamped to 10; 10 going up becomes 12, clamped back to 10, so it
		/// wraps to 0; 0 going down wraps to 10.
		/// </summary>
		public static int NewValue(int oldValue, bool isPositive, int minimum, int maximum, int interval)
		{
			int changedValue = System.Math.Min(System.Math.Max(oldValue + (interval * (isPositive ? 1 : -1)), minimum), maximum);
			
			if (changedValue == oldValue)
			{
				changedValue = isPositive ? minimum : maximum;
			}

			return changedValue;
		}

		#endregion
	}
}
