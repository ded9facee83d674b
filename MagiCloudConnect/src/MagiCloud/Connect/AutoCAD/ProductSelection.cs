/*
 * Connects the product selection flow to AutoCAD and BelviLix. Initialize picks the toolbar button
 * whose ClassName matches the constructor argument and stores it in Settings.ActiveButton, which
 * the later methods read and change. SelectDucts adds duct airflow JSON to jsonData.
 * GetSelectedProductsData turns the data stored on the picked drawing objects into typed products.
 * FinalizeProductDataDataStream and UpdateConnectionInfo set the connection settings of the active
 * button.
 */
using BelviLix.Plugins.MagiDefines;
using BelviLix.Plugins.MagiCOMClient;
using MagiCloudController;
using MagiCloudController.Data;
using MagiCloudController.ProductRequirement;
using MagiQpdSrv;
using System;
using System.Collections.Generic;
using System.Linq;
using MagiCloud.Connect.AutoCAD.Utils;
using MagiCloud.Connect.Common.Models;
using MagiCloud.Connect.Common.Product;
using MagiCloud.Connect.Common;

namespace MagiCloud.Connect.AutoCAD
{
    public class ProductSelection : ProductSelectionBase
    {
        string className;

        public ProductSelection(ApplicationSettings settings, string className) : base(settings)
        {
            this.className = className;
        }

        /// <summary>
        /// Hides the base Settings and returns the settings given to the constructor, cast back to
        /// the AutoCAD ApplicationSettings type.
        /// </summary>
        new public ApplicationSettings Settings
        {
            get
            {
                return (ApplicationSettings)settings;
            }
        }

        public override bool Initialize()
        {
            // FirstOrDefault takes the first button with a matching ClassName, or null if there is
            // none.
            Settings.ActiveButton = Settings.AutoCADSettings.Buttons.ToList().FirstOrDefault(c => c.ClassName == className);

            // base.Initialize runs only when BelviLix is loaded; otherwise the result stays false.
            bool result = MCUtils.IsBelviLixLoaded(settings.AppName);
            if (result)
                result = base.Initialize();

            return result;
        }

        public void SelectDucts()
        {
            InputData inputData = new InputData();
            string pipedData;
            // If the user presses Esc, InputData leaves pipedData as an empty string, so jsonData
            // does not change.
            inputData.GetAirFlowsAndPressuresFromDucts("Select ducts for air handling unit and hit enter or continue without data by pressing Esc key", out pipedData);
            jsonData = string.Format("{0}{1}", jsonData, pipedData);
        }

        protected override void InsertProduct(SelectionToolProductData productData)
        {
            ProductCreator creator = new ProductCreator();
            creator.Insert(Settings, productData);
        }

        protected override void  InsertHood(KitchenHood hood, bool isImport = false)
        {
            ProductCreator creator = new ProductCreator();
            creator.InsertHood(Settings, hood, isImport);
        }

        protected override List<T> GetSelectedProductsData<T>(string prompt)
        {
            // After each SelectObjects call, Selected is reported as an invalid selection and
            // Cancel returns null. Only other results go on to read the stored product data.
            SelectObjectsRetVal ret = SelectObjectsRetVal.Selected;
            int iStableLoop = 0;
            List<T> selectedProductsData = new List<T>();
            bool stayInLoop = true;
            // The loop stops after 1000 tries. If no valid selection was made by then, it returns
            // an empty list, not null.
            while (stayInLoop && iStableLoop < 1000)
            {
                iStableLoop++;
                AcadHandlesList selectedProducts = ACADUtils.SelectObjects(prompt, ref ret, false);

                if (ret == SelectObjectsRetVal.Selected)
                {
                    Common.Utils.ShowErrorMessage(settings.AppName, "Invalid selection");
                    continue;
                }
                else if (ret == SelectObjectsRetVal.Cancel) // if user pressed cancel. No message must be shown in this case
                    return null;

                List<string> strings = new List<string>();
                foreach (string item in selectedProducts)
                {
                    var str = XDataUtils.GetXrecord(item, settings.AppName, Settings.XRecordKey);
                    // Duplicate stored strings are removed, so identical products selected several
                    // times deserialize only once. An object without data adds nothing.
                    if (str != null && !strings.Contains(str))
                        strings.Add(str);
                }
                // If any string fails to deserialize, the error is shown and products already
                // added stay in the list. The loop then ends if at least one was added.
                try
                {
                    foreach (var item in strings)
                    {
                        T product = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(item);
                        selectedProductsData.Add(product);
                    }
                }
                catch (Exception)
                {
                    Common.Utils.ShowErrorMessage(settings.AppName, "Getting product data failed.");
                }

                // An empty result, for example from objects with no Xrecord under the key, prompts
                // the user again.
                if (selectedProductsData.Count == 0)
                {
                    Common.Utils.ShowErrorMessage(settings.AppName, "Invalid selection");
                    continue;
                }
                else
                {
                    stayInLoop = false;
                }
            }
            return selectedProductsData;
        }

		protected override void FinalizeProductDataDataStream(SelectionToolProductData productData)
		{
			disciplineId discipline = CProductSearch.disciplineOfPartClass((partClassId) productData.PartClassID);

			// Only disciplines in MCEdisciplines are finalized, with the size database turned on
			// and the family database turned off.
			if (MCUtils.MCEdisciplines.Contains(discipline))
			{
                Settings.ActiveButton.ConnSettings.CreateFamilyDatabase = false;
                Settings.ActiveButton.ConnSettings.CreateSizeDatabase = true;
                ProductDataHandler.FinalizeData(Settings.ActiveButton.ConnSettings, productData);
			}

            // Whichever branch ran, the flags end as family on and size off. The sizing-only
            // values from the branch above are not left on the button.
            Settings.ActiveButton.ConnSettings.CreateFamilyDatabase = true;
            Settings.ActiveButton.ConnSettings.CreateSizeDatabase = false;
		}

        protected override void UpdateConnectionInfo()
        {
            Settings.ActiveButton.ConnSettings.Language = MCUtils.GetBelviLixLanguage();

            //Check if BelviLix HPV or BelviLix MEP Creator is loaded. Does some compatibility stuff if needed.
            bool bHPVorMCE = MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(20173206);
            // If neither product is loaded, MarketArea is set to this empty string.
            string marketArea = string.Empty;
            if (bHPVorMCE)
            {
                //Check if BelviLix HPV is loaded and set market area for MagiCloud Connect if needed
                if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixforHPVLoaded())
                {
                    marketArea = MagiComUtils.GetMagiComUtilsInstance().GetMarketAreaForHPV();
                }

                //Check if BelviLix MEP Creator is loaded and set market area for MagiCloud Connect if needed
                if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixforMCELoaded())
                {
                    // Checked after HPV, so if both products are loaded the MCE market area
                    // overwrites the HPV one.
                    marketArea = MagiComUtils.GetMagiComUtilsInstance().GetMarketAreaFoMCE();
                }

                //Set market area if needed
                Settings.ActiveButton.ConnSettings.MarketArea = marketArea;

                //Use Exclude Version if it is defined
                string exclude = MagiComUtils.GetMagiComUtilsInstance().GetExcludeVersion();
                // AppVersion is replaced only when an exclude version is returned that is not
                // blank.
                if (!string.IsNullOrWhiteSpace(exclude))
                {
                    Settings.ActiveButton.ConnSettings.AppVersion = exclude;
                }
            } //End of compatibility stuff
        }
    } //end of class declaration
} //end of namespace MagiCloud.Connect.AutoCAD
