namespace Business.KomerciTst {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class komerci_capture_testeSoapClient : System.ServiceModel.ClientBase<Business.KomerciTst.komerci_capture_testeSoap>, Business.KomerciTst.komerci_capture_testeSoap {
        
        public komerci_capture_testeSoapClient() {
        }
        
        public komerci_capture_testeSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public komerci_capture_testeSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public komerci_capture_testeSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public komerci_capture_testeSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Xml.XmlNode ConfPreAuthorizationTst(string Filiacao, string Distribuidor, string Total, string TransOrig, string Parcelas, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd) {
            return base.Channel.ConfPreAuthorizationTst(Filiacao, Distribuidor, Total, TransOrig, Parcelas, Data, NumAutor, NumCV, Concentrador, Usr, Pwd);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> ConfPreAuthorizationTstAsync(string Filiacao, string Distribuidor, string Total, string TransOrig, string Parcelas, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd) {
            return base.Channel.ConfPreAuthorizationTstAsync(Filiacao, Distribuidor, Total, TransOrig, Parcelas, Data, NumAutor, NumCV, Concentrador, Usr, Pwd);
        }
        
        public System.Xml.XmlNode GetAuthorizedTst(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string ConfTxn, string AddData) {
            return base.Channel.GetAuthorizedTst(Total, Transacao, Parcelas, Filiacao, NumPedido, Nrcartao, CVC2, Mes, Ano, Portador, IATA, Distribuidor, Concentrador, TaxaEmbarque, Entrada, Pax1, Pax2, Pax3, Pax4, Numdoc1, Numdoc2, Numdoc3, Numdoc4, ConfTxn, AddData);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> GetAuthorizedTstAsync(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string ConfTxn, string AddData) {
            return base.Channel.GetAuthorizedTstAsync(Total, Transacao, Parcelas, Filiacao, NumPedido, Nrcartao, CVC2, Mes, Ano, Portador, IATA, Distribuidor, Concentrador, TaxaEmbarque, Entrada, Pax1, Pax2, Pax3, Pax4, Numdoc1, Numdoc2, Numdoc3, Numdoc4, ConfTxn, AddData);
        }
        
        public System.Xml.XmlNode GetAuthorizedAVSTst(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string CPF, string Endereco, string Num1, string Complemento, string Cep1, string Cep2, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4) {
            return base.Channel.GetAuthorizedAVSTst(Total, Transacao, Parcelas, Filiacao, NumPedido, Nrcartao, CVC2, Mes, Ano, Portador, CPF, Endereco, Num1, Complemento, Cep1, Cep2, IATA, Distribuidor, Concentrador, TaxaEmbarque, Entrada, Pax1, Pax2, Pax3, Pax4, Numdoc1, Numdoc2, Numdoc3, Numdoc4);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> GetAuthorizedAVSTstAsync(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string CPF, string Endereco, string Num1, string Complemento, string Cep1, string Cep2, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4) {
            return base.Channel.GetAuthorizedAVSTstAsync(Total, Transacao, Parcelas, Filiacao, NumPedido, Nrcartao, CVC2, Mes, Ano, Portador, CPF, Endereco, Num1, Complemento, Cep1, Cep2, IATA, Distribuidor, Concentrador, TaxaEmbarque, Entrada, Pax1, Pax2, Pax3, Pax4, Numdoc1, Numdoc2, Numdoc3, Numdoc4);
        }
        
        public System.Xml.XmlNode CouncilReportTst(string Filiacao, string Distribuidor, string Data_Inicial, string Data_Final, string Tipo_Trx, string Status_Trx, string Servico_AVS, string Usr, string Pwd) {
            return base.Channel.CouncilReportTst(Filiacao, Distribuidor, Data_Inicial, Data_Final, Tipo_Trx, Status_Trx, Servico_AVS, Usr, Pwd);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> CouncilReportTstAsync(string Filiacao, string Distribuidor, string Data_Inicial, string Data_Final, string Tipo_Trx, string Status_Trx, string Servico_AVS, string Usr, string Pwd) {
            return base.Channel.CouncilReportTstAsync(Filiacao, Distribuidor, Data_Inicial, Data_Final, Tipo_Trx, Status_Trx, Servico_AVS, Usr, Pwd);
        }
        
        public System.Xml.XmlNode ConfirmTxnTst(string Data, string NumSqn, string NumCV, string NumAutor, string Parcelas, string TransOrig, string Total, string Filiacao, string Distribuidor, string NumPedido, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string AddData) {
            return base.Channel.ConfirmTxnTst(Data, NumSqn, NumCV, NumAutor, Parcelas, TransOrig, Total, Filiacao, Distribuidor, NumPedido, Pax1, Pax2, Pax3, Pax4, Numdoc1, Numdoc2, Numdoc3, Numdoc4, AddData);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> ConfirmTxnTstAsync(string Data, string NumSqn, string NumCV, string NumAutor, string Parcelas, string TransOrig, string Total, string Filiacao, string Distribuidor, string NumPedido, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string AddData) {
            return base.Channel.ConfirmTxnTstAsync(Data, NumSqn, NumCV, NumAutor, Parcelas, TransOrig, Total, Filiacao, Distribuidor, NumPedido, Pax1, Pax2, Pax3, Pax4, Numdoc1, Numdoc2, Numdoc3, Numdoc4, AddData);
        }
        
        public System.Xml.XmlNode VoidTransactionTst(string Total, string Filiacao, string NumCV, string NumAutor, string Concentrador, string Usr, string Pwd) {
            return base.Channel.VoidTransactionTst(Total, Filiacao, NumCV, NumAutor, Concentrador, Usr, Pwd);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> VoidTransactionTstAsync(string Total, string Filiacao, string NumCV, string NumAutor, string Concentrador, string Usr, string Pwd) {
            return base.Channel.VoidTransactionTstAsync(Total, Filiacao, NumCV, NumAutor, Concentrador, Usr, Pwd);
        }
        
        public System.Xml.XmlNode VoidConfPreAuthorizationTst(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd) {
            return base.Channel.VoidConfPreAuthorizationTst(Filiacao, Distribuidor, Total, Data, NumAutor, NumCV, Concentrador, Usr, Pwd);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> VoidConfPreAuthorizationTstAsync(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd) {
            return base.Channel.VoidConfPreAuthorizationTstAsync(Filiacao, Distribuidor, Total, Data, NumAutor, NumCV, Concentrador, Usr, Pwd);
        }
        
        public System.Xml.XmlNode SalesSummTst(string Filiacao, string Usr, string Pwd) {
            return base.Channel.SalesSummTst(Filiacao, Usr, Pwd);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> SalesSummTstAsync(string Filiacao, string Usr, string Pwd) {
            return base.Channel.SalesSummTstAsync(Filiacao, Usr, Pwd);
        }
        
        public System.Xml.XmlNode VoidPreAuthorizationTst(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd) {
            return base.Channel.VoidPreAuthorizationTst(Filiacao, Distribuidor, Total, Data, NumAutor, NumCV, Concentrador, Usr, Pwd);
        }
        
        public System.Threading.Tasks.Task<System.Xml.XmlNode> VoidPreAuthorizationTstAsync(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd) {
            return base.Channel.VoidPreAuthorizationTstAsync(Filiacao, Distribuidor, Total, Data, NumAutor, NumCV, Concentrador, Usr, Pwd);
        }
    }
}
