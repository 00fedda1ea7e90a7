using System;
using System.Xml;
using System.Xml.Serialization;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Lets XmlSerializer write a TimeSpan, which it cannot do itself, as an xs:duration text
	/// (e.g. PT9H30M).
	/// </summary>
	public class XmlTimeSpan
	{
		private TimeSpan _value = TimeSpan.Zero;

		public XmlTimeSpan() { }
		public XmlTimeSpan(TimeSpan source) { _value = source; }

		public static implicit operator TimeSpan(XmlTimeSpan o) => o?._value ?? default(TimeSpan);
		public static implicit operator XmlTimeSpan(TimeSpan o) => new XmlTimeSpan(o);

		[XmlText]
		public string Default
		{
			get => XmlConvert.ToString(_value);
			set => _value = XmlConvert.ToTimeSpan(value);
		}
	}
}
