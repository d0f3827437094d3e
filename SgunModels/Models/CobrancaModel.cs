/*
 * Full charge record holding application, description, origin, coupon code, creation and nullable
 * update dates, and gross, discount and net amounts. It also holds the charged user by id and
 * object, status, token, installments, migration and event-card flags, and annuity or event price
 * rows.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CobrancaModel
    {
        public int Id { get; set; }
        public int AplicacaoId { get; set; }
        public string DescricaoCobranca { get; set; }
        public bool IsDeleted { get; set; }
        public string OrigemCobranca { get; set; }
        public string CodigoIdentificadorCupomDesconto { get; set; }
        public DateTime? DataAtualizacao { get; set; }
        public DateTime DataCadastro { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorDesconto { get; set; }
        /// <summary>
        /// ValorLiquido is stored, not computed: gross 200 and discount 50 do not produce 150 here
        /// unless a caller sets it.
        /// </summary>
        public decimal ValorLiquido { get; set; }
        public int UsuarioCobrancaId { get; set; }
        public int StatusCobranca { get; set; }
        public string TokenCobranca { get; set; }
        public int Parcelas { get; set; }
        public bool HasMigracao { get; set; }
        public bool HasBeneficiariosCartaoEvento { get; set; }
        public UsuarioCobrancaModel UsuarioCobranca { get; set; }
        public AnuidadeCategoriaPrazoModel AnuidadeCategoriaPrazo { get; set; }
        public EventoCategoriaPrazoModel EventoCategoriaPrazo { get; set; }
    }
}
