/*
 * Builds the list of usable firmware packages at construction and answers lookups against it. Each
 * top-level subfolder of the application's "Firmware" folder becomes a FirmwarePackage, and only
 * those reporting PackageOK are kept. A missing folder leaves the list empty. The list is filled
 * once, so packages added on disk later are not seen by this instance.
 */
namespace Firmware
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Utilities;

    class FirmwarePackages
    {
        List<FirmwarePackage> _firmwarePackageList = new List<FirmwarePackage>();
        readonly string _firmwarePackageFilePath = Helper.GetApplicationPath("Firmware");

        public FirmwarePackages()
        {
            this.FindFirmwarePackages();
        }

        public FirmwarePackage[] GetAllFirmwarePackages
        {
            // Each call returns a new array copied from the list.
            get { return _firmwarePackageList.ToArray(); }
        }

        public FirmwarePackage GetFirmwarePackage(string firmwarePackageName)
        {
            FirmwarePackage firmwarePackage = null;
            foreach (FirmwarePackage firmwarePack in this.GetAllFirmwarePackages)
            {
                // There is no break, so if two packages share a name the later one in folder order
                // is returned. The result is null if none matches.
                if (firmwarePackageName.Equals(firmwarePack.PackageName, StringComparison.OrdinalIgnoreCase))
                {
                    firmwarePackage = firmwarePack;
                }
            }
            return firmwarePackage;
        }

        public bool HasNewerFirmware(string readerName, string firmwareVersion)
        {
            return !string.IsNullOrEmpty(this.GetNewerFirmwarePackageName(readerName, firmwareVersion));
        }

        public string GetNewerFirmwarePackageName(string readerName, string firmwareVersion)
        {
            string newerFirmwarePackageName = string.Empty;
            foreach (FirmwarePackage firmwarePack in this.GetAllFirmwarePackages)
            {
                // Returns the first package, in the order Directory.GetDirectories listed the
                // folders, whose reader name matches and whose model-and-version text sorts after
                // firmwareVersion by ordinal, case-insensitive comparison. For example,
                // "CIR315_0102" compared with "CIR315_0101" first differs at the last character,
                // where "2" is above "1", so it counts as newer.
                if (
                    readerName.Equals(firmwarePack.ReaderName, StringComparison.OrdinalIgnoreCase)
                    &&
                    String.Compare(firmwarePack.ReaderModelAndFirmwareVersion, firmwareVersion, StringComparison.OrdinalIgnoreCase) > 0
                    )
                {
                    newerFirmwarePackageName = firmwarePack.PackageName;
                    break;
                }
            }
            return newerFirmwarePackageName;
        }

        private void FindFirmwarePackages()
        {
            Logger.AddLine(LanguageHelper.GetString("FirmwareFindingPackages"), _firmwarePackageFilePath);

            if (Directory.Exists(_firmwarePackageFilePath))
            {
                foreach (string firmwarePackagePath in Directory.GetDirectories(_firmwarePackageFilePath, "*",
                                                                                SearchOption.TopDirectoryOnly))
                {
                    FirmwarePackage firmwarePackage = new FirmwarePackage(firmwarePackagePath);
                    if (firmwarePackage.PackageOK)
                    {
                        _firmwarePackageList.Add(firmwarePackage);
                    }
                }
            }
            Logger.AddLine(LanguageHelper.GetString("FirmwareFindingPackagesCompleted"));
        }
    }
}
