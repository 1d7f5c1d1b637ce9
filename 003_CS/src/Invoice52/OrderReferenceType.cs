using System;
using System.Xml.Serialization;

namespace Invoice52
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://isdoc.cz/namespace/invoice")]
public class OrderReferenceType {
    
    private string salesOrderIDField;
    
    private string externalOrderIDField;
    
    private System.DateTime issueDateField;
    
    public string SalesOrderID
    {
        get
        {
            return salesOrderIDField;
        }
        set
        {
            salesOrderIDField = value;
        }
    }
    
    public string ExternalOrderID
    {
        get
        {
            return externalOrderIDField;
        }
        set
        {
            externalOrderIDField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
    public System.DateTime IssueDate
    {
        get
        {
            return issueDateField;
        }
        set
        {
            issueDateField = value;
        }
    }
}
}
