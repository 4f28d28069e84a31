using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Tobii.Research.Properties
{
  [CompilerGenerated]
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  [DebuggerNonUserCode]
  internal class Resource
  {
    static ResourceManager resourceMan;
    static CultureInfo resourceCulture;

    internal Resource()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("Tobii.Research.Properties.Resource", typeof(Resource).Assembly);
        }

        return resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
      get
      {
        return resourceCulture;
      }

      set
      {
        resourceCulture = value;
      }
    }

    internal static string AlreadyInCalibrationModeException
    {
      get
      {
        return ResourceManager.GetString("AlreadyInCalibrationModeException", resourceCulture);
      }
    }

    internal static string ArgumentOutOfRangeException
    {
      get
      {
        return ResourceManager.GetString("ArgumentOutOfRangeException", resourceCulture);
      }
    }

    internal static string CalibrationModeNotSupported
    {
      get
      {
        return ResourceManager.GetString("CalibrationModeNotSupported", resourceCulture);
      }
    }

    internal static string ConnectionFailedException
    {
      get
      {
        return ResourceManager.GetString("ConnectionFailedException", resourceCulture);
      }
    }

    internal static string DisplayAreaNotValid
    {
      get
      {
        return ResourceManager.GetString("DisplayAreaNotValid", resourceCulture);
      }
    }

    internal static string EyeTrackerUnavailableException
    {
      get
      {
        return ResourceManager.GetString("EyeTrackerUnavailableException", resourceCulture);
      }
    }

    internal static string FeatureNotSupportedException
    {
      get
      {
        return ResourceManager.GetString("FeatureNotSupportedException", resourceCulture);
      }
    }

    internal static string FirmwareUpgradeNotSupportedException
    {
      get
      {
        return ResourceManager.GetString("FirmwareUpgradeNotSupportedException", resourceCulture);
      }
    }

    internal static string IncompatibleFirmwarePackageException
    {
      get
      {
        return ResourceManager.GetString("IncompatibleFirmwarePackageException", resourceCulture);
      }
    }

    internal static string InsufficientLicenseException
    {
      get
      {
        return ResourceManager.GetString("InsufficientLicenseException", resourceCulture);
      }
    }

    internal static string InternalErrorException
    {
      get
      {
        return ResourceManager.GetString("InternalErrorException", resourceCulture);
      }
    }

    internal static string InvalidOperationException
    {
      get
      {
        return ResourceManager.GetString("InvalidOperationException", resourceCulture);
      }
    }

    internal static string NotInCalibrationModeException
    {
      get
      {
        return ResourceManager.GetString("NotInCalibrationModeException", resourceCulture);
      }
    }

    internal static string SavedLicenseFailedToApplyException
    {
      get
      {
        return ResourceManager.GetString("SavedLicenseFailedToApplyException", resourceCulture);
      }
    }

    internal static string UnknownFirmwareVersionException
    {
      get
      {
        return ResourceManager.GetString("UnknownFirmwareVersionException", resourceCulture);
      }
    }
  }
}
