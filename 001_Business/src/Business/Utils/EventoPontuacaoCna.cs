/*
 * Flat data holder pairing an event's id, description and CNA score with a user's name, login and
 * postal address fields; it has no behavior.
 */
using System;
using Data.Entities;

namespace Business.Utils
{
  public class EventoPontuacaoCna
  {
    public int EventoId { get; set; }
    public String DescricaoEvento { get; set; }
    public Int32 PontuacaoCNA { get; set; }
    public String NomeUsuario { get; set; }
    public String LoginUsuario { get; set; }
    public String Logradouro { get; set; }
    public String Numero { get; set; }
    public String Complemento { get; set; }
    public String Bairro { get; set; }
    public String Cep { get; set; }
    public String Cidade { get; set; }
    public String Estado { get; set; }
  }
}
