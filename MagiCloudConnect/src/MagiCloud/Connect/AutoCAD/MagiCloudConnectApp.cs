using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;

namespace MagiCloud.Connect.AutoCAD
{
	/// <summary>
	/// Starts the plug-in in AutoCAD: reads its settings file (beside the assembly), builds its ribbon,
	/// and holds the commands that the ribbon buttons send with their product class.
	/// </summary>
	public class MagiCloudConnectApp : IExtensionApplication
	{
		public const string SettingsFile = "MagiCloudConnect.json";

		public static ApplicationSettings Settings { get; private set; }

		public void Initialize()
		{
			string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Settings = JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(Path.Combine(folder, SettingsFile)));
			new AutoCADUI(Settings.AutoCADSettings).CreateRibbon();
		}

		public void Terminate()
		{
		}

		/// <summary>
		/// Selects a product of the class in MagiCloud and inserts it.
		/// </summary>
		[CommandMethod("MCINSERTPRODUCT")]
		public static void InsertProduct()
		{
			string className = AskClassName();
			if (className != null)
				new ProductSelection(Settings, className).Initialize();
		}

		/// <summary>
		/// For an air handling unit: the ducts are selected first, and their airflows and pressure
		/// drops go to the selection tool.
		/// </summary>
		[CommandMethod("MCINSERTAHU")]
		public static void InsertAirHandlingUnit()
		{
			string className = AskClassName();
			if (className == null)
				return;
			ProductSelection selection = new ProductSelection(Settings, className);
			selection.SelectDucts();
			selection.Initialize();
		}

		/// <summary>
		/// Inserts again the kitchen hoods that the user picks among the placed ones.
		/// </summary>
		[CommandMethod("MCREINSERTHOODS")]
		public static void ReinsertHoods()
		{
			string className = AskClassName();
			if (className != null)
				new ProductSelection(Settings, className).InsertSelectedHoods();
		}

		private static string AskClassName()
		{
			PromptResult result = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetString("Product class: ");
			return result.Status == PromptStatus.OK ? result.StringResult : null;
		}
	}
}
