using System;
using System.Configuration;

namespace dalbeDor.Generic.Utils
{
	internal partial class ConfigurationUtil
	{
	}
}
