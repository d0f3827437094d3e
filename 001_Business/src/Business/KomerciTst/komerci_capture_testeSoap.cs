namespace Business.KomerciTst
{
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ecommerce.redecard.com.br", ConfigurationName="KomerciTst.komerci_capture_testeSoap")]
    public interface komerci_capture_testeSoap
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/ConfPreAuthorizationTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode ConfPreAuthorizationTst(string Filiacao, string Distribuidor, string Total, string TransOrig, string Parcelas, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/ConfPreAuthorizationTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> ConfPreAuthorizationTstAsync(string Filiacao, string Distribuidor, string Total, string TransOrig, string Parcelas, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/GetAuthorizedTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode GetAuthorizedTst(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string ConfTxn, string AddData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/GetAuthorizedTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> GetAuthorizedTstAsync(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string ConfTxn, string AddData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/GetAuthorizedAVSTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode GetAuthorizedAVSTst(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string CPF, string Endereco, string Num1, string Complemento, string Cep1, string Cep2, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/GetAuthorizedAVSTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> GetAuthorizedAVSTstAsync(string Total, string Transacao, string Parcelas, string Filiacao, string NumPedido, string Nrcartao, string CVC2, string Mes, string Ano, string Portador, string CPF, string Endereco, string Num1, string Complemento, string Cep1, string Cep2, string IATA, string Distribuidor, string Concentrador, string TaxaEmbarque, string Entrada, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/CouncilReportTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode CouncilReportTst(string Filiacao, string Distribuidor, string Data_Inicial, string Data_Final, string Tipo_Trx, string Status_Trx, string Servico_AVS, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/CouncilReportTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> CouncilReportTstAsync(string Filiacao, string Distribuidor, string Data_Inicial, string Data_Final, string Tipo_Trx, string Status_Trx, string Servico_AVS, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/ConfirmTxnTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode ConfirmTxnTst(string Data, string NumSqn, string NumCV, string NumAutor, string Parcelas, string TransOrig, string Total, string Filiacao, string Distribuidor, string NumPedido, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string AddData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/ConfirmTxnTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> ConfirmTxnTstAsync(string Data, string NumSqn, string NumCV, string NumAutor, string Parcelas, string TransOrig, string Total, string Filiacao, string Distribuidor, string NumPedido, string Pax1, string Pax2, string Pax3, string Pax4, string Numdoc1, string Numdoc2, string Numdoc3, string Numdoc4, string AddData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/VoidTransactionTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode VoidTransactionTst(string Total, string Filiacao, string NumCV, string NumAutor, string Concentrador, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/VoidTransactionTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> VoidTransactionTstAsync(string Total, string Filiacao, string NumCV, string NumAutor, string Concentrador, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/VoidConfPreAuthorizationTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode VoidConfPreAuthorizationTst(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/VoidConfPreAuthorizationTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> VoidConfPreAuthorizationTstAsync(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/SalesSummTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode SalesSummTst(string Filiacao, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/SalesSummTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> SalesSummTstAsync(string Filiacao, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/VoidPreAuthorizationTst", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Xml.XmlNode VoidPreAuthorizationTst(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ecommerce.redecard.com.br/VoidPreAuthorizationTst", ReplyAction="*")]
        System.Threading.Tasks.Task<System.Xml.XmlNode> VoidPreAuthorizationTstAsync(string Filiacao, string Distribuidor, string Total, string Data, string NumAutor, string NumCV, string Concentrador, string Usr, string Pwd);
    }
}
