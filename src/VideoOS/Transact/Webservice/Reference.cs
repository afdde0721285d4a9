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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactProvider", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactProvider : object {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactSource", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactSource : object {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactConfiguration", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactConfiguration : object {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactProperty", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactProperty : object {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                this.KeyField = value;
            }
        }
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ValueField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactFault", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactFault : object {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactConnectionData", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactConnectionData : object {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactEvent", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactEvent : object {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WSTransactEventGroup", Namespace="http://schemas.datacontract.org/2004/07/VideoOS.Transact.Webservice")]
    [System.SerializableAttribute()]
    public partial class WSTransactEventGroup : object {
    }
}
