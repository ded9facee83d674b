using MagiCloud.Connect.AutoCAD.Utils;
using MagiCloud.Connect.Common;
using MagiCloud.Connect.Common.Models;
using MagiCloud.Connect.Common.ViewModels;
using MagiCloud.Connect.Common.Views;
using MagiCloudController.Data;
using MagiCloudController.Interfaces;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using BelviLix.Plugins.MagiCOMClient;
using MagiQpdSrv;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace MagiCloud.Connect.AutoCAD
{
	/// <summary>
	/// Class to insert the product to BelviLix.
	/// </summary>
	public class ProductCreator
	{
		/// <summary>
		/// Part class ID that routes a product to the distribution box dialog when the active
		/// ribbon button does not use the BelviLix install command.
		/// </summary>
		private const uint AirDistributionBoxPartClassId = 130;

		ApplicationSettings settings;
		Autodesk.AutoCAD.ApplicationServices.Document acadDoc;
		/// <summary>
		/// Set by IsBelviLixLoaded from the product's discipline and passed on to
		/// BelviLixProductDialog, so they describe the last checked product.
		/// </summary>
		private bool isHPV;
		private bool isMCE;

		public ProductCreator()
		{
			acadDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
		}

		/// <summary>
		/// Returns false when BelviLix is not loaded or no active settings are found. If the button
		/// does not use BelviLix and the class is not a distribution box, nothing is inserted and
		/// the result stays true.
		/// </summary>
		public bool Insert(ApplicationSettings settings, SelectionToolProductData productData)
		{
			bool success = false;
			this.settings = settings;

			if (IsBelviLixLoaded(productData))
			{
				success = UpdateActiveSettings(productData);
				if (success)
				{
					// The file is created before branching, so a null path from a failed save
					// still reaches the insert paths.
					string qpdFile = SaveDatabaseToTempFile(productData);
					if (settings.ActiveButton.UseBelviLix)
					{
						success = InsertProductToBelviLix(productData, qpdFile);
					}
					else if (productData.PartClassID == AirDistributionBoxPartClassId)
					{
						success = InsertDistributionBox(productData, qpdFile);
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Always returns true, including when the required BelviLix version is not loaded. On
		/// import the stored position and orientation are kept; otherwise parts start at the hood's
		/// top level and the user places them with the jig.
		/// </summary>
		public bool InsertHood(ApplicationSettings settings, KitchenHood hood, bool isImport = false)
		{
			this.settings = settings;
			if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(20172300))
			{
				var magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
				var otherStubs = new AcadHandlesList();
				var topName = string.Empty;
				foreach (var data in hood.SelectionToolProductDatas.ProductDataList)
				{

					magiComUtils.AddDeviceToBelviLixProject(data.QpdStream, data.ClassName, hood.UserCode, data.ProductID, data.VariantID);
					// Extract parts use the extract system and airflow; every other class uses the
					// supply values.
					var part = magiComUtils.CreateAirTerminalDevice(data.ClassName, hood.UserCode, data.ProductID, data.VariantID, MagiDefines.GetTypeDefineByQPDClassName(data.ClassName), data.ClassName == "dExtractType" ? hood.ExtractSystemID : hood.SupplySystemID, isImport ? hood.Position : new System.Windows.Media.Media3D.Point3D(0, 0, hood.TopLevelOfTheHood), isImport ? hood.Direction : new System.Windows.Media.Media3D.Vector3D(1, 0, 0), isImport ? hood.Normal : new System.Windows.Media.Media3D.Vector3D(0, 0, 1), data.ClassName == "dExtractType" ? hood.ExtractAirflow : hood.SupplyAirflow, 90, 1);
					// The extract part becomes the top of the package. If the list has several
					// extract parts, the last one wins; if it has none, topName stays empty.
					if (data.ClassName == "dExtractType")
					{
						topName = part;
					}
					else
					{
						otherStubs.Add(part);
					}

				}

				magiComUtils.CreateProductPackage(topName, otherStubs, string.Empty, string.Empty, string.Empty, string.Empty);
				// The top part is added only after the package is created, so it is not passed as
				// its own child, but it is still jigged, tagged and moved with the others.
				otherStubs.Add(topName);
				if (!isImport)
					JigglerUtils.Jig(otherStubs, new System.Windows.Media.Media3D.Point3D(0, 0, 0));

				// After the jig, only the height is reset to the hood's top level, while X and Y
				// stay where the user placed the part.
				var currentPosition = magiComUtils.GetPartAttribute<System.Windows.Media.Media3D.Point3D>(topName, "/part/position/wcs");
				var desiredPosition = new System.Windows.Media.Media3D.Point3D(currentPosition.X, currentPosition.Y, hood.TopLevelOfTheHood);
				var currentDirection = magiComUtils.GetPartAttribute<System.Windows.Media.Media3D.Vector3D>(topName, "/part/direction/wcs");
				var currentNormal = magiComUtils.GetPartAttribute<System.Windows.Media.Media3D.Vector3D>(topName, "/part/normal/wcs");
				hood.Normal = currentNormal;
				hood.Position = desiredPosition;
				hood.Direction = currentDirection;
				// The same serialized hood, with its final placement, is stored on every part of
				// the package, so any part can give back the hood settings.
				var hoodJson = JsonConvert.SerializeObject(hood);
				XDataUtils.SetXrecord(topName, settings.AppName, settings.XRecordKey, hoodJson);
				otherStubs.ToList().ForEach(handle => XDataUtils.SetXrecord(handle, settings.AppName, settings.XRecordKey, hoodJson));
				if (!isImport)
					magiComUtils.MovePart(otherStubs, currentPosition, currentDirection, currentNormal, desiredPosition, currentDirection, currentNormal);
				if (hood.AddHoodText)
					AddHoodTextToDrawing(hood);
			}

			return true;
		}

		/// <summary>
		/// The label sits 400 drawing units from the hood position, along the hood direction
		/// rotated by 90. It uses text size 150 with equal line spacing and a width of 900.
		/// </summary>
		private void AddHoodTextToDrawing(KitchenHood hood)
		{
			var text = string.Empty;

			if (hood.IncludesSupplyDevice)
			{
				// With supply, the second line shows the supply flow and then the extract flow,
				// for example "120 l\s \ 150 l\s".
				text = $"{hood.UserCode}{Environment.NewLine}{hood.SupplyAirflow} l\\s \\ {hood.ExtractAirflow} l\\s";
			}
			else
			{
				text = $"{hood.UserCode}{Environment.NewLine}{hood.ExtractAirflow} l\\s";
			}

			var position = hood.Position;
			var rotatedDirection = ACADUtils.RotateVector(hood.Direction, 90);
			var rotatedVector = new Autodesk.AutoCAD.Geometry.Vector3d(rotatedDirection.X, rotatedDirection.Y, rotatedDirection.Z);
			rotatedVector = rotatedVector.MultiplyBy(400);
			position = ACADUtils.MovePointByVector(position, ACADUtils.AcadVectorToDotNetVector(rotatedVector));
			var textSize = 150;
			var lineSpacing = textSize;
			var textWidth = 900;
			ACADUtils.CreateMultilineText(text, position, hood.Direction, textWidth, "bratanoTxt", lineSpacing);
		}

		/// <summary>
		/// Sets the active discipline and connection settings
		/// </summary>
		/// <returns>Returns true if LINEID or Connection settings found, false otherwise</returns>    
		bool UpdateActiveSettings(SelectionToolProductData productData)
		{
			// TakeActiveSettings fills currentButton by reference, and the button is stored even
			// when the call fails.
			AutoCADButton currentButton = null;
			bool success = MCUtils.TakeActiveSettings(settings, productData, ref currentButton);
			settings.ActiveButton = currentButton;

			return success;
		}

		/// <summary>
		/// Inserts the product to BelviLix
		/// </summary>
		/// <param name="productData">Searched product</param>
		/// <param name="qpdFile">Path of the temporary QPD file</param>
		bool InsertProductToBelviLix(SelectionToolProductData productData, string qpdFile)
		{
			BelviLixProductDialog insert = new BelviLixProductDialog(settings, productData, qpdFile, isHPV, isMCE);
			return insert.Insert();
		}

		/// <summary>
		/// Inserts the selected Distribution Box
		/// </summary>
		/// <param name="productData">Selected Distribution Box</param>
		/// <param name="qpdFile">Path of the temporary QPD file</param>
		bool InsertDistributionBox(SelectionToolProductData productData, string qpdFile)
		{
			bool success = false;
			// The culture settings stay in effect only inside this using block, while the dialog
			// runs.
			using (new CultureSettings(MCUtils.GetBelviLixLanguage()))
			{
				var ventSystems = MCUtils.GetBelviLixVentilationSystems();

				if (productData != null)
				{
					DistributionBoxInsertView insertDistBoxView = new DistributionBoxInsertView();
					// The dialog only offers the ventilation systems read from BelviLix before it
					// opens.
					DistributionBoxVM insertDistBoxViewModel = new DistributionBoxVM(string.Format("{0} - {1}", settings.AppName, "Installation Properties"), productData, Common.Utils.PluginPlatform.AutoCAD, ventSystems);
					insertDistBoxViewModel.CloseWindow = new Action(insertDistBoxView.Close);
					insertDistBoxView.DataContext = insertDistBoxViewModel;
					insertDistBoxView.ShowDialog();
					success = insertDistBoxViewModel.DialogResult;

					if (success)
					{
						success = AddDistributionBox(settings, insertDistBoxViewModel.CurrentDistBox);
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Connects selected Distribution Box to BelviLix
		/// </summary>
		/// <param name="settings">The settings</param>
		/// <param name="distBox">Distribution Box model</param>
		private bool AddDistributionBox(ApplicationSettings settings, DistributionBoxModel distBox)
		{
			bool success = false;
			try
			{
				this.settings = settings;
				// Returns true whenever BelviLix is loaded, even when the QPD file could not be
				// saved and no box was placed.
				if (IsBelviLixLoaded(distBox.Data))
				{
					string qpdFile = SaveDatabaseToTempFile(distBox.Data);
					if (!string.IsNullOrWhiteSpace(qpdFile))
					{
						var quantityFilename = QbaseHandler.GetQmodel(distBox.Data.QpdStream, distBox.Data.ClassID, distBox.Data.ProductID);
						if (string.IsNullOrWhiteSpace(quantityFilename))
						{
							throw new Exception(string.Format("Could not read Qmodel for {0}", distBox.Data.ProductID));
						}

						var belviLixUtils = MagiComUtils.GetMagiComUtilsInstance();
						var partStub =
							  belviLixUtils.CreateCustomObject(distBox.BelviLixSystem.ID,
							  new System.Windows.Media.Media3D.Point3D(0, 0, distBox.TopLevel),
							  new System.Windows.Media.Media3D.Vector3D(1, 0, 0),
							  new System.Windows.Media.Media3D.Vector3D(0, 0, 1),
							  "",
							  distBox.Data.ProductID,
							  "");

						belviLixUtils.SetPartAttribute<string>(partStub, "/Part/Geometry/Source[0]/QModel/Filename", quantityFilename);
						// When no modification matches the product ID, FirstOrDefault gives null
						// and the loop throws; the catch below turns that into an error message.
						var modification = distBox.Data.Modifications.FirstOrDefault(z => z.OriginalID == distBox.Data.ProductID);
						foreach (var attribute in modification.ProductAttributes)
						{
							// The name is compared in lower case, so any casing of "QModelParams"
							// matches.
							if (string.Equals(attribute.Name.ToLower(), "qmodelparams"))
							{
								belviLixUtils.SetPartAttribute<string>(partStub, "/Part/Geometry/Source[0]/QModel/Params", attribute.Value);
							}
						}

						var otherStubs = new AcadHandlesList();
						var otherStub = MCUtils.CreateConnectionStubs(partStub, distBox.Data.QpdStream,
							  distBox.Data.ClassID, distBox.Data.ProductID, distBox.BelviLixSystem.ID);
						if (!string.IsNullOrWhiteSpace(otherStub))
						{
							otherStubs.Add(otherStub);
						}

						// The part stub is added to the list only after the package is created, so
						// it is jigged with its connection stub without being its own child.
						belviLixUtils.CreateProductPackage(partStub, otherStubs, "All", "Hide", "Main", string.Empty);
						otherStubs.Add(partStub);
						JigglerUtils.Jig(otherStubs, new System.Windows.Media.Media3D.Point3D(0, 0, 0));
						// Temporary files are only deleted on success; an exception skips both
						// deletes.
						Common.Utils.DeleteTempFile(quantityFilename);
						Common.Utils.DeleteTempFile(qpdFile);
					}

					success = true;
				}
			}
			catch (Exception ex)
			{
				Common.Utils.ShowErrorMessage(this.settings.AppName, ex.Message);
			}

			return success;
		}

		/// <summary>
		/// Checks BelviLix is loaded and connected to correct architecture
		/// </summary>
		/// <param name="productData">The product information</param>
		/// <returns>True if correct</returns>
		bool IsBelviLixLoaded(SelectionToolProductData productData)
		{
			// This minimum version is not the same as the one InsertHood checks.
			bool isLoaded = MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(20173206);

			if (isLoaded)
			{
				var discipline = MagiQpdSrv.CProductSearch.disciplineOfPartClass((partClassId)productData.PartClassID);
				isHPV = MCUtils.HPVdisciplines.Contains(discipline);
				isMCE = MCUtils.MCEdisciplines.Contains(discipline);

				// The HPV check takes priority. A discipline in neither list keeps the general
				// loaded result.
				if (isHPV)
				{
					isLoaded = MagiComUtils.GetMagiComUtilsInstance().IsBelviLixforHPVLoaded();
					if (!isLoaded) Common.Utils.ShowInfoMessage(settings.AppName, $"{Resources.ErrorToAddProduct}{Environment.NewLine}{Resources.ConnectToEPJProject}");
				}
				else if (isMCE)
				{
					isLoaded = MagiComUtils.GetMagiComUtilsInstance().IsBelviLixforMCELoaded();
					if (!isLoaded) Common.Utils.ShowInfoMessage(settings.AppName, $"{Resources.ErrorToAddProduct}{Environment.NewLine}{Resources.ConnectToMEPProject}");
				}
			}
			else Common.Utils.ShowInfoMessage(settings.AppName, $"{Resources.ErrorToAddProduct}{Environment.NewLine}{Resources.InstallBelviLixVersion}");

			return isLoaded;
		}

		/// <summary>
		/// Converts the QPD stream to a temp file
		/// </summary>
		/// <param name="productData">The product data information</param>
		/// <returns>The temp file name if the file could be created, null otherwise.</returns>
		private string SaveDatabaseToTempFile(SelectionToolProductData productData)
		{
			var productFile = Common.Utils.SaveDatabaseFile(productData);

			// Show message if file is not saved
			if (string.IsNullOrEmpty(productFile))
				Common.Utils.ShowErrorMessage(settings.AppName, Resources.MissingQPD);

			return productFile;
		}
	}

	/// <summary>
	/// Inserts a product through the BelviLix install command
	/// </summary>
	public class BelviLixProductDialog
	{
		ApplicationSettings settings;
		Autodesk.AutoCAD.ApplicationServices.Document acadDoc;
		IProductData productData;
		string qpdFile;
		private bool isHPV;
		private bool isMCE;

		public BelviLixProductDialog(ApplicationSettings settings, IProductData productData, string qpdFile, bool isHPV, bool isMCE)
		{
			this.settings = settings;
			acadDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

			this.productData = productData;
			this.qpdFile = qpdFile;
			this.isHPV = isHPV;
			this.isMCE = isMCE;
		}

		/// <summary>
		/// Only HPV and MCE products run an install command; otherwise the file is deleted and true
		/// is returned.
		/// </summary>
		public bool Insert()
		{
			bool success = true;
			try
			{
				Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
				if (isHPV)
				{
					// HPV installs by product ID, while MCE installs by variant ID.
					ed.Command("-MAGIINSTALLNEWPRODUCT", qpdFile, productData.ClassName, productData.ProductID);
				}
				else if (isMCE)
				{
					ed.Command("-MEINSTALLNEWPRODUCT", qpdFile, productData.ClassName, productData.VariantID);
				}
				Common.Utils.DeleteTempFile(qpdFile);
			}
			catch (Exception e)
			{
				success = false;

				if (isHPV)
				{
					Common.Utils.ShowErrorMessage(settings.AppName, string.Format("{0} {1}", Resources.ErrorToAddProductToEPJ, e.Message));
				}
				else if (isMCE)
				{
					Common.Utils.ShowErrorMessage(settings.AppName, string.Format("{0} {1}", Resources.ErrorToAddProductToMEP, e.Message));
				}
				else
				{
					Common.Utils.ShowErrorMessage(settings.AppName, string.Format("{0} {1}", Resources.ErrorToAddProduct, e.Message));
				}
			}
			return success;
		}
	}
}
