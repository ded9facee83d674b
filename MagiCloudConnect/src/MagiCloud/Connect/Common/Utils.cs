using MagiCloudController.Data;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace MagiCloud.Connect.Common
{
	public static class Utils
	{
		public enum PluginPlatform { AutoCAD }

		public static void ShowErrorMessage(string header, string message)
		{
			MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		public static void ShowInfoMessage(string header, string message)
		{
			MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public static string GetVersionNumber(Assembly assembly)
		{
			return assembly.GetName().Version.ToString();
		}

		/// <summary>
		/// Saves the product's database to a temporary file; null when it cannot be saved.
		/// </summary>
		public static string SaveDatabaseFile(SelectionToolProductData productData)
		{
			try
			{
				string file = Path.Combine(Path.GetTempPath(), productData.ProductID + ".qpd");
				File.WriteAllBytes(file, productData.QpdStream.ToArray());
				return file;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static void DeleteTempFile(string file)
		{
			if (File.Exists(file))
				File.Delete(file);
		}
	}

	/// <summary>
	/// Uses the language for the user interface while it lives, and the earlier one again after.
	/// </summary>
	public class CultureSettings : IDisposable
	{
		private readonly CultureInfo previous = Thread.CurrentThread.CurrentUICulture;

		public CultureSettings(string language)
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentUICulture = previous;
		}
	}
}
