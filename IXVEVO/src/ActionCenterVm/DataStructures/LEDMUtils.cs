/*
 * Loads the LEDM JSON saved for the currently selected device and converts it into a
 * ProductAlertTable. CreateLEDMDataFromFile finds the device's model name and serial number. It
 * then builds a relative path under local storage, creating the model/serial folders when they are
 * missing, and reads the file's text. That text is parsed with CreateLEDMDataFromString and handed
 * to the device operation service, whose callback supplies the table. Open and read failures are
 * only logged and give an empty string, so the caller gets null instead of an exception.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using System.IO;
using Newtonsoft.Json;

namespace IXVEVO.ActionCenterVm.DataStructures
{
    public partial class LEDMUtils
    {
        /// <summary>
        /// Builds a relative folder path: "model/serial" when both are given, "model" when there is
        /// no serial, and empty when there is no model name. Folders are created only when the path
        /// does not already exist. OpenIfExists reuses a model folder that is already there.
        /// </summary>
        private static async Task<string> CreateFolder(IHPFileSystem fileSystem, string modelName, string serialNumber)
        {
            IHPFolder localFolder = await fileSystem.GetLocalStorageFolderAsync();
            string path = string.Empty;
            if(!string.IsNullOrEmpty(modelName))
            {
                if(!string.IsNullOrEmpty(serialNumber))
                    path = Path.Combine(modelName, serialNumber);
                else
                    path = modelName;
            }
            if (await localFolder.CheckExistsAsync(path) == JStorageExistenceCheckResult.NotExist)
            {
                IHPFolder modelDataFolder = await localFolder.CreateFolderAsync(modelName, JStorageCreationCollisionOption.OpenIfExists);
                await modelDataFolder.CreateFolderAsync(serialNumber, JStorageCreationCollisionOption.OpenIfExists);
            }
            return path;
        }

        /// <summary>
        /// By default the result is relative to the local storage folder, which is the form
        /// ReadLEDMDataFromFile expects. Passing bFullPath prefixes the folder's FullPath.
        /// </summary>
        private static async Task<string> GetDataFileFullPathName(IHPFileSystem fileSystem, string modelName, string serialNumber, string baseFileName, bool bFullPath = false)
        {
            var folderName = await CreateFolder(fileSystem, modelName, serialNumber);
            string fileName = Path.Combine(folderName, baseFileName);

            if (bFullPath == true)
            {
                fileName = Path.Combine((await fileSystem.GetLocalStorageFolderAsync()).FullPath, fileName);
            }

            return fileName;
        }

        /// <summary>
        /// The two try blocks separate failures to open the file from failures to read it in the
        /// log. Both leave the result empty, and the logger is optional.
        /// </summary>
        private static async Task<string> ReadLEDMDataFromFile(IHPFileSystem fileSystem, string fileName, ILogHelper logger = null)
        {
            string ledmDataString = string.Empty;
            try
            {
                var f = await (await (await fileSystem.GetLocalStorageFolderAsync()).GetFileAsync(fileName)).OpenAsync(JStorageFileAccess.Read);

                try
                {
                    // Disposing the reader also closes the opened stream, so the file is not left
                    // open.
                    using (StreamReader sw = new StreamReader(f))
                    {
                        ledmDataString = await sw.ReadToEndAsync();
                    }
                }
                catch (Exception localException)
                {
                    logger?.LogException(() => "reading file", localException);
                }
            }
            catch (Exception ex)
            {
                logger?.LogException(() => "opening file", ex);
            }

            return ledmDataString;
        }

        /// <summary>
        /// This creates a ProductAlertTable from LEDM JSON saved to file. It should return
        /// a valid object, but if for some reason we need to detect NULL object,
        /// we may want to update this to return string instead and create this object
        /// in the function which will call page analytics.
        /// This method is called from UI as well as core.
        /// </summary>
        /// <param name="deviceManager"></param>
        /// <param name="fileSystem"></param>
        /// <param name="fileName"></param>
        /// <param name="logger"></param>
        public static async Task<ProductAlertTable> CreateLEDMDataFromFile(IDeviceManager deviceManager, IHPFileSystem fileSystem, string fileName, ILogHelper logger = null)
        {
            ProductAlertTable productAlertTable = null;

            // A missing device manager, or a selection that is not a SmartAppDeviceDataContract,
            // returns null without touching storage.
            if (deviceManager != null)
            {
                var ddc = deviceManager.SelectedItem as SmartAppDeviceDataContract;

                if (ddc != null)
                {
                    string modelName = ddc.ModelName;
                    string sNumber = ddc.SerialNumber;

                    string fileFullPathName = await GetDataFileFullPathName(fileSystem, modelName, sNumber, fileName);                    
                    var fromJson = await ReadLEDMDataFromFile(fileSystem, fileFullPathName, logger);

                    // An empty or unreadable file skips the conversion and returns null.
                    if(!string.IsNullOrEmpty(fromJson))
                    {
                        object convertDyn = CreateLEDMDataFromString(fromJson);
                        // The status callback is ignored. The table is only set if the service
                        // calls the second callback, and otherwise the method returns null.
                        await deviceManager.DeviceOperationService.ConvertLEDMProductStatusDyn(ddc, convertDyn, productStatus => { }, pad => { productAlertTable = pad; });
                    }
                }
            }

            return productAlertTable;
        }
    }
}
