/*
 * Holds the three hidden language pack options from the command line and converts them into a
 * BuildVectorConfiguration. The parser fills the properties through their Parameter attributes,
 * and FwuManager passes the result to build vector validation.
 */
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CydaZo.Configuration
{
	public class FirmwareConfiguration : IFirmwareConfiguration
	{
		[Parameter(
			new[] { "r", "region" },
			Description = "Language pack region to use when doing headset update or build number to derive it from",
			IsHidden = true)]
		public int? Region { get; set; } = LanguagePackRegion.LanguagePackRegionNotSpecified;

		[Parameter(
			new[] { "l", "langcode" },
			Description = "Language pack language code to use when doing headset update or the sub build number to derive it from",
			IsHidden = true)]
		public int LanguageCode { get; set; } = 0;

		[Parameter(
			new[] { "tr", "tuneregion" },
			Description = "Language pack tuning region to use when doing headset update or build number to derive it from",
			IsHidden = true)]
		public int? TuneRegion { get; set; } = null;

		/// <summary>
		/// Copies the values without filtering them. The updater itself only receives positive
		/// values, which FwuManager applies separately from this object.
		/// </summary>
		public BuildVectorConfiguration ToBuildVectorConfiguration()
		{
			return new BuildVectorConfiguration
			{
				Region = Region,
				LanguageCode = LanguageCode,
				TuneRegion = TuneRegion,
			};
		}
	}
}
