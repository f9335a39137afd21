// Stand-in for the maker's licence library (braveno.ComponentModel.LicenseProvider).
// It always refuses: every licence it hands out is Invalid, and nothing makes one valid.
using System;
using System.ComponentModel;

namespace braveno.ComponentModel.LicenseProvider
{
	/// <summary>The states a licence can be in, under every name the products use.</summary>
	public abstract class LicenseValidator
	{
		public enum LicenseState
		{
			Invalid, Valid, Expired, Trial, TrialExpired, ExpiredTrial, Demo, NotFound, NullKey,
			InvalidLicense, InValidTrialExpired, IsTrialValid, IsValid, TrialLicense,
			ValidEvaluation, ValidEvaluationExpired, ValidProduction, ValidWithExpiryDate,
			Full, Partial, Product, Suite, Debug, Missing, None
		}
	}

	public class MSIBLicenseValidator : LicenseValidator
	{
	}

	public class VELSAVOLicenseValidator : LicenseValidator
	{
	}

	/// <summary>A refused licence.</summary>
	public class PlusPackLicense : License
	{
		private readonly string key;

		internal PlusPackLicense(Type type)
		{
			key = type.FullName;
		}

		public override string LicenseKey
		{
			get { return key; }
		}

		public LicenseValidator.LicenseState Validity
		{
			get { return LicenseValidator.LicenseState.Invalid; }
		}

		public DateTime ExpiryDate
		{
			get { return DateTime.MinValue; }
		}

		public override void Dispose()
		{
		}
	}

	public class PlusPackLicenseProvider : System.ComponentModel.LicenseProvider
	{
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return new PlusPackLicense(type);
		}
	}
}
