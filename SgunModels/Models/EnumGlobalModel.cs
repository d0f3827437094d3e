/*
 * Nests the enums used as codes elsewhere; the class itself has no members, so it only acts as a
 * qualifier, as in EnumGlobalModel.TipoBuscaCnab.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EnumGlobalModel
    {
        public enum TipoAssociacao
        {
            Associado = 1,
            NaoAssociado = 2,
            /// <summary>
            /// Associado, Associados and Socio all share the value 1, so they compare equal, and
            /// ToString on 1 may return any of these names.
            /// </summary>
            Associados = 1,
            Socio = 1
        }

        public enum StatusCobranca
        {
        }

        public enum OpcaoPagamento
        {
        }

        public enum TipoBaixa
        {
            AgenciaBancaria = 1
        }

        public enum TipoBuscaCobranca
        {
            Nome = 1,
            CupomDesconto = 2,
            IdCobranca = 3,
            Servico = 4
        }

        public enum TipoBuscaCnab
        {
            comErros = 1,
            semErros = 2
        }

        public enum TipoBuscaImportaAnuidade
        {
            comErros = 1,
            semErros = 2
        }
    }
}
