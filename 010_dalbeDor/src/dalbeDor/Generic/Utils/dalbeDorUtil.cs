using System;
using System.Text;
using System.Web;

namespace dalbeDor.Generic.Utils
{
    internal partial class dalbeDorUtil
    {
    }
}
