namespace VideoOS.Transact {
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CommTypes", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact")]
    public enum CommTypes {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UDP,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TCP,
    }
}
