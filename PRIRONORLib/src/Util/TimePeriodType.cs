/*
 * Defines the units of a time period; because no names are given, XML serialization writes each
 * member under its own name.
 */
using System.Drawing.Text;

using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;



namespace PRIRONOR.Util
{
	[XmlType("")]
	public enum TimePeriodType
	{
		[XmlEnumAttribute()] seconds = 0,
		[XmlEnumAttribute()] minutes,
		[XmlEnumAttribute()] hours,
		[XmlEnumAttribute()] days,
		[XmlEnumAttribute()] years,
        [XmlEnumAttribute()] monthtodate,
		[XmlEnumAttribute()] yeartodate
   }
}
