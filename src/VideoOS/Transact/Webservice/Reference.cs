namespace VideoOS.Transact.Webservice {
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactSourceState", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    public enum WSTransactSourceState {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disabled,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Suspended,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Running,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactFaultState", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    public enum WSTransactFaultState {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Token,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CLC,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadParameter,
    }
}
