using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using jk;

namespace eb
{
	/// <summary>
	/// Translates the user interface from &lt;language&gt;.config (config format) in the
	/// translations folder. Keys are the names of the string fields ("SearchLabel=Suche") and, for
	/// forms, "Form.Control" for a control's or menu item's text and "Form" for the caption.
	/// Without a file the English defaults stay.
	/// </summary>
	public static class Localizer
	{
		private static Hashtable translations = new Hashtable();

		/// <summary>
		/// Loads the translation for languageCode (a three-letter ISO code) and sets the public
		/// static string fields of stringsType that it names.
		/// </summary>
		public static void Initialize(System.Type stringsType, string localizationsDirectory, string languageCode)
		{
			translations = CoreHelpers.ReadConfig(Path.Combine(CoreHelpers.NativePath(localizationsDirectory), languageCode + ".config"));
			foreach (FieldInfo field in stringsType.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				string text = (string) translations[field.Name];
				if (text != null && field.FieldType == typeof(string))
					field.SetValue(null, text);
			}
		}

		/// <summary>
		/// Translates the caption, controls and main-menu items of a form.
		/// </summary>
		public static void Apply(Form form)
		{
			string text = (string) translations[form.Name];
			if (text != null)
				form.Text = text;
			ApplyTo(form.Name + ".", form.Controls);
			if (form.Menu != null)
				ApplyTo(form.Name + ".", form.Menu.MenuItems);
		}

		private static void ApplyTo(string prefix, Control.ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				string text = (string) translations[prefix + control.Name];
				if (text != null)
					control.Text = text;
				ApplyTo(prefix, control.Controls);
			}
		}

		private static void ApplyTo(string prefix, Menu.MenuItemCollection items)
		{
			foreach (MenuItem item in items)
			{
				string text = (string) translations[prefix + item.Name];
				if (text != null)
					item.Text = text;
				ApplyTo(prefix, item.MenuItems);
			}
		}
	}
}
