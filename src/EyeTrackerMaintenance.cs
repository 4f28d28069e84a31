using System;
using System.IO;
using System.Threading.Tasks;

namespace Tobii.Research
{
    /// <summary>
    /// Interface to handle maintenance operations for eye tracker.
    /// </summary>
    public interface IEyeTrackerMaintenance
    {
        /// <summary>
        /// Updates the firmware for a device.
        /// </summary>
        /// <param name="firmware">Firmware to upload to the eye tracker.</param>
        /// <exception cref="System.ArgumentException">Thrown when chosen firmware is not suitable for device to which it is being applied.</exception>
        void UpdateFirmware(byte[] firmware);

        /// <summary>
        /// Updates the firmware for a device asynchronously.
        /// </summary>
        /// <param name="firmware">Firmware to upload to the eye tracker.</param>
        /// <return>Does not return anything.
        /// </return>
        Task UpdateFirmwareAsync(byte[] firmware);


        /// <summary>
        /// Updates the firmware for a device.
        /// </summary>
        /// <param name="firmware">Firmware to upload to the eye tracker as a stream.</param>
        /// <exception cref="System.ArgumentException">Thrown when chosen firmware is not suitable for device to which it is being applied.</exception>
        void UpdateFirmware(Stream firmware);

        /// <summary>
        /// Updates the firmware for a device asynchronously.
        /// </summary>
        /// <param name="firmware">Firmware to upload to the eye tracker as a stream.</param>
        /// <return>Does not return anything.
        /// </return>
        Task UpdateFirmwareAsync(Stream firmware);

        /// <summary>
        /// Queries diagnostic information from the device.
        /// </summary>
        /// <param name="imageCount">Amount of images to include in the diagnostics package. Only applicable if images are included.</param>
        /// <param name="frequency">The filtering frequency of images. Only applicable if images are included.</param>
        /// <param name="includeImages">If true, images are included in the diagnostics package.</param>
        /// <returns>Diagnostics package from the device as a byte array.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown when the operation failed for some other reason.</exception>
        /// <exception cref="System.UnauthorizedAccessException">Thrown when the application doesn't have permissions to perform the operation.</exception>
        /// <exception cref="System.NotSupportedException">Thrown when the operation is not supported by the device.</exception>
        byte[] GetDiagnosticsPackage(int imageCount, int frequency, Boolean includeImages);

        /// <summary>
        /// Queries diagnostic information from the device in an asynchronous manner.
        /// </summary>
        /// <param name="imageCount">Amount of images to include in the diagnostics package. Only applicable if images are included.</param>
        /// <param name="frequency">The filtering frequency of images. Only applicable if images are included.</param>
        /// <param name="includeImages">If true, images are included in the diagnostics package.</param>
        /// <returns>Diagnostics package from the device as a byte array.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown when the operation failed for some other reason.</exception>
        /// <exception cref="System.UnauthorizedAccessException">Thrown when the application doesn't have permissions to perform the operation.</exception>
        /// <exception cref="System.NotSupportedException">Thrown when the operation is not supported by the device.</exception>
        Task<byte[]> GetDiagnosticsPackageAsync(int imageCount, int frequency, Boolean includeImages);

        /// <summary>
        /// Store the specified key on eye tracker. The specified key must be a asymmetric key pair. Upon successful return, the eye tracker will be in possession of a version of the key.
        /// The eye tracker may choose to discard the key and return <code>ExternalSignalLicenseValidationResult.InvalidApplicationSignature</code> in which the specified key should not work for the client.
        /// If the call succeeds and <code>validationResult</code> contains <code>LicenseValidationResult.OK</code> the key has been successfully stored on the device. 
        /// This method is only available for eye trackers with a native license model (not upgraded 1.X).
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <param name="validationResult">Validation result will be placed in here.</param>
        /// <returns>True if the key was successfully stored on the device, otherwise false.</returns>
        /// <exception cref="System.ArgumentException">Thrown when the license key is not valid.</exception>
        bool TrySaveLicenseOnDevice(LicenseKey licenseKey, out LicenseValidationResult validationResult);

        /// <summary>
        /// Retrives the license key stored on the device.
        /// If the call succeeds, the license key has been successfully retrieved from the device. 
        /// This method is only available for eye trackers with a native license model (not upgraded 1.X).
        /// It might block depending on the device.
        /// </summary>
        /// <param name="licenseKey">License key read from device.</param>
        /// <returns>True if the license could be read, otherwise false.</returns>
        bool TryReadLicenseFromDevice(out LicenseKey licenseKey);

        /// <summary>
        /// Clears the license key stored on the device.
        /// This method is only available for eye trackers with a native license model (not upgraded 1.X).
        /// It might block depending on the device.
        /// </summary>
        void ClearSavedLicenseFromDevice();

        /// <summary>
        /// Gets the license level of the licenses applied on the device.
        /// This method is only available for eye trackers with a native license model (not upgraded 1.X).
        /// </summary>
        /// <returns>License level.</returns>
        /// <exception cref="Tobii.Research.StateRetrievalFailedException">Thrown when the license level could not be retrieved from the eye tracker.</exception>
        LicenseLevel GetLicenseLevel();

        /// <summary>
        /// Check if there is a firmware package for the device.
        /// </summary>
        /// <param name="firmwarePackage">Firmware to check.</param>
        /// <returns>Does the package contain a firmware that could be put on the device?</returns>
        FirmwarePackageCompatibility CheckFirmwarePackageCompatibility(byte[] firmwarePackage);
    }

    /// <summary>
    /// Different possible levels that are derived from the validated license on the device.
    /// </summary>
    public enum LicenseLevel
    {
        /// <summary>
        /// Blocked device, no access at all.
        /// </summary>
        Blocked,
        /// <summary>
        /// Consumer level.
        /// </summary>
        Consumer,
        /// <summary>
        /// Configuration allowed.
        /// </summary>
        Config,
        /// <summary>
        /// Professional level.
        /// </summary>
        Professional,
        /// <summary>
        /// Internal level.
        /// </summary>
        Internal,
        /// <summary>
        /// Unknown license level.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Results of license validation.
    /// </summary>
    public enum LicenseValidationResult
    {
        /// <summary>
        /// The validation is Ok, the license is valid and enabled.
        /// </summary>
        Ok,

        /// <summary>
        /// This license has been tampered with (not at all to be used with customer eye trackers).
        /// </summary>
        Tampered,

        /// <summary>
        /// The application signature is invalid.
        /// </summary>
        InvalidApplicationSignature,

        /// <summary>
        /// The application is not signed.
        /// </summary>
        NonSignedApplication,

        /// <summary>
        /// The license has expired.
        /// </summary>
        Expired,

        /// <summary>
        /// The license has not been enabled yet (not at all to be used with customer eye trackers).
        /// </summary>
        Premature,

        /// <summary>
        /// The process name is not valid for the license.
        /// </summary>
        InvalidProcessName,

        /// <summary>
        /// The serial number was not valid for the license.
        /// </summary>
        InvalidSerialNumber,

        /// <summary>
        /// The model is not valid for the license.
        /// </summary>
        InvalidModel
    }
}
