// Element types of the EPO exchange schema that EpoServices.cs names; their content is kept as mixed text.
namespace BTermDiscovery.EpoServices {
    using System.Xml.Serialization;

    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class addressbookType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class classType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class confplaceType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class confsponsorType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class conftitleType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class cpyrtType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class departmentType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class descripType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class editionType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class firstnameType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class iidType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class imprintType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class isbnType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class keywordType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class lastnameType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class locationType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class middlenameType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class nameType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class notesType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class onlineType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class orgnameType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class othercitType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class prefixType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class pubidType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class refnoType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class registerednumberType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class roleType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class serialType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class seriesType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class subnameType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class subtitleType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class suffixType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class synonymType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class textType { [XmlText] public string[] Text; }
    [XmlType(Namespace="http://www.epo.org/exchange")] public partial class vidType { [XmlText] public string[] Text; }
}
