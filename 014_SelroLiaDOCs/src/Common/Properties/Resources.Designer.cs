namespace SelroLia.DOCs.Common.Properties
{
	/// <summary>
	///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
	/// </summary>
	// Этот класс создан автоматически классом StronglyTypedResourceBuilder
	// с помощью такого средства, как ResGen или Visual Studio.
	// Для добавления или удаления члена измените файл .ResX, а затем перезапустите ResGen
	// с параметром /str или перестройте свой проект VS.
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute ()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute ()]
	internal class Resources {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute ("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources() {
		}
		
		/// <summary>
		///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if ((resourceMan == null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.Common.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Перезаписывает свойство CurrentUICulture текущего потока для всех
		///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на Дни.
		/// </summary>
		internal static string Days {
			get {
				return ResourceManager.GetString("Days", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на Часы.
		/// </summary>
		internal static string Hours {
			get {
				return ResourceManager.GetString("Hours", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на V.
		/// </summary>
		internal static string logChecked {
			get {
				return ResourceManager.GetString("logChecked", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на No.
		/// </summary>
		internal static string logNo {
			get {
				return ResourceManager.GetString("logNo", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на X.
		/// </summary>
		internal static string logUnchecked {
			get {
				return ResourceManager.GetString("logUnchecked", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на Yes.
		/// </summary>
		internal static string logYes {
			get {
				return ResourceManager.GetString("logYes", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на Мл. сек..
		/// </summary>
		internal static string Milliseconds {
			get {
				return ResourceManager.GetString("Milliseconds", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на Минуты.
		/// </summary>
		internal static string Minutes {
			get {
				return ResourceManager.GetString("Minutes", resourceCulture);
			}
		}
		
		/// <summary>
		///   Поиск локализованной строки, похожей на Секунды.
		/// </summary>
		internal static string Seconds {
			get {
				return ResourceManager.GetString("Seconds", resourceCulture);
			}
		}
	}
}
