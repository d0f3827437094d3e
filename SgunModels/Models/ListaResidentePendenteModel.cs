/*
 * Row holding a user's id, name, login and city and a document path, plus RelUsuarioAssociado and
 * RelUsuarioNaoAssociado, each null unless set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ListaResidentePendenteModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Cidade { get; set; }
        public string PathDocumentoComprobatorio { get; set; }
        public RelUsuarioAssociadoModel RelUsuarioAssociado { get; set; }
        public RelNaoAssociadoModel RelUsuarioNaoAssociado { get; set; }
    }
}
