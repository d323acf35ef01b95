/*
 * Holds the fields of one call request and turns them into an XML string with XmlSerializer. Each
 * property becomes an attribute named as the property with an "s" prefix, such as sVersion or sTo,
 * on a root element named MakeCall. The class does no validation; Serialize writes whatever the
 * properties hold when it is called.
 */
namespace DrariVik.EldaVel
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

	/// <summary>
	/// MakeCall Message 처리 메서드 지정
	/// </summary>
	[Serializable]
	public class MakeCall
	{
		#region Process Field

		private string _Version;
        private string _Id;
        private string _Password;
        private string _Domain;
        private string _Extension;
        private string _CallerId;
        private string _To;
		#endregion

		#region Properties

		/// <summary>
		/// Property Version 
		/// </summary>
		[XmlAttribute("sVersion")]
		public string Version
		{
			get { return _Version; }
			set { _Version = value; }
		}

        [XmlAttribute("sId")]
		public string ID
		{
			get { return _Id; }
			set { _Id = value; }
		}

        [XmlAttribute("sPassword")]
		public string Password
		{
			get { return _Password; }
			set { _Password = value; }
		}

        [XmlAttribute("sDomain")]
		public string Domain
		{
			get { return _Domain; }
			set { _Domain = value; }
		}

        [XmlAttribute("sExtension")]
        public string Extension
        {
            get { return _Extension; }
            set { _Extension = value; }
        }

        [XmlAttribute("sCallerId")]
        public string CallerId
        {
            get { return _CallerId; }
            set { _CallerId = value; }
        }

        [XmlAttribute("sTo")]
        public string To
        {
            get { return _To; }
            set { _To = value; }
        }

		#endregion

		#region Process

		/// <summary>
		/// Message Xml 로 Serialize 합니다.
		/// </summary>
		/// <returns>string</returns>
		public string Serialize()
		{
			// Because the XML is written to a StringWriter, its declaration names utf-16 as the
			// encoding; string properties that are null are left out as attributes.
			XmlSerializer serializer = new XmlSerializer(typeof(MakeCall));
			StringBuilder builder = new StringBuilder();
			StringWriter writer = new StringWriter(builder);
			serializer.Serialize(writer, this);
			writer.Close();

			// The builder still holds the text after the writer is closed, so reading it here
			// returns the full document.
			return builder.ToString();
		}
		#endregion
	}
}
