namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// The map service behind a NearestPlaceholder; NearestMapPointProvider answers it with
	/// MapPoint .NET.
	/// </summary>
	public interface INearestMapProvider
	{
	}

	/// <summary>
	/// An entity type of the points of interest data source: its display name and its name.
	/// </summary>
	public class NearestMapEntityType
	{
		private string name;
		private string value;

		public NearestMapEntityType(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public string Value
		{
			get { return value; }
		}
	}

	/// <summary>
	/// One point of interest found near the searched place, kept in view state.
	/// </summary>
	[System.Serializable]
	public class NearestResult
	{
		private int resultCount;
		private double score;
		private string name;
		private string addressLine;
		private string primaryCity;
		private string secondaryCity;
		private string postalCode;

		public NearestResult(int resultCount, double score, string name, string addressLine, string primaryCity,
			string secondaryCity, string postalCode, string countryRegion, double longitude, double latitude)
		{
			this.resultCount = resultCount;
			this.score = score;
			this.name = name;
			this.addressLine = addressLine;
			this.primaryCity = primaryCity;
			this.secondaryCity = secondaryCity;
			this.postalCode = postalCode;
		}

		public int ResultCount
		{
			get { return resultCount; }
		}

		public double Score
		{
			get { return score; }
		}

		public string Name
		{
			get { return name; }
		}

		public string AddressLine
		{
			get { return addressLine; }
		}

		public string PrimaryCity
		{
			get { return primaryCity; }
		}

		public string SecondaryCity
		{
			get { return secondaryCity; }
		}

		public string PostalCode
		{
			get { return postalCode; }
		}
	}
}
