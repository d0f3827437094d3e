/*
 * Builds and sends HTML notification emails to one recipient fixed at construction. Each public
 * Enviar method assigns the inherited Para, Titulo and Texto members and only then calls the
 * inherited Enviar, so recipient, subject and body must all be set before that call. Bodies come
 * from private Texto builders that assemble HTML with a StringBuilder, HTML-encoding the stored
 * name and some passed values. Two senders return Enviar's bool result and the rest discard it.
 * Most bodies greet the stored name, while the two administrator notices greet an administrator
 * and describe the passed user instead.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Data.Entities.Evento;

namespace Business.Utils
{
  /// <summary>
  /// Sender bound to a single address; every send in this class goes to the email given to the
  /// constructor.
  /// </summary>
  public class EmailUsuario : UEmailBase
  {
    /// <summary>
    /// Name used in the greetings; it may be null or blank, and most builders then print the
    /// greeting without a name.
    /// </summary>
    private string nome;
    /// <summary>
    /// Recipient address, checked as non-blank in the constructor and copied into Para by every
    /// sender.
    /// </summary>
    private string email;

    /// <summary>
    /// Passes default header and footer objects to the base class. Throws ArgumentNullException for
    /// a null, empty or whitespace-only email; the name is stored without any check.
    /// </summary>
    public EmailUsuario(string pEmail, string pNome)
      : base(new DefaultEmailHeader(), new DefaultEmailFooter())
    {
      if (string.IsNullOrWhiteSpace(pEmail))
        throw new ArgumentNullException("pEmail");
      this.email = pEmail;
      this.nome = pNome;
    }

    /// <summary>
    /// Sends the recovery link to the stored address. The body gets the Footer spacer markup
    /// appended, and the bool from Enviar(false) is dropped.
    /// </summary>
    public void EnviarNotificaoTrocaDeSenha(string urlTrocaDeSenha)
    {
      Para = email;
      Titulo = "[GARNEZO] - Recuperação de senha";
      Texto = TextoTrocaDeSenha(urlTrocaDeSenha) + Footer();
      Enviar(false);
    }

    /// <summary>
    /// Sends an administrator notice that the given user asked to change login to newLogin. The
    /// user must be non-null, because the body builder reads its Nome and Login.
    /// </summary>
    public void EnviarNotificacaoTrocaLogin(Data.Entities.Usuario user, string newLogin)
    {
      Para = email;
      Titulo = "[GARNEZO] - Alteração de  CPF";
      Texto = TextoTrocaDeCpf(user, newLogin) + Footer();
      Enviar(false);
    }

    /// <summary>
    /// Sends an administrator notice of a category change request; texto carries the request
    /// details and is HTML-encoded into the body.
    /// </summary>
    public void EnviarNotificacaoTrocaCategoria(Data.Entities.Usuario user, string texto)
    {
      Para = email;
      Titulo = "[GARNEZO] - Alteração de  Categoria";
      Texto = TextoTrocaDeCategoria(user, texto) + Footer();
      Enviar(false);
    }

    /// <summary>
    /// Confirmation of a finished registration. The subject reads inscricao.Evento.Descricao, so
    /// the registration and its event must be non-null; user may be null. No Footer is appended
    /// here, and the caller receives Enviar(true)'s result.
    /// </summary>
    public bool EnviarNotificaçãoInscricaoPaga(Inscricao inscricao, Data.Entities.Usuario user)
    {
      Para = email;
      Titulo = "[GARNEZO] - Inscrição Finalizada - " + inscricao.Evento.Descricao;
      Texto = TextoNotificacaoInscricaoPaga(inscricao, user);
      return Enviar(true);
    }

    /// <summary>
    /// The registration supplies only the event description in the subject; the body is a fixed
    /// message with the greeting. Returns Enviar(true)'s result.
    /// </summary>
    public bool EnviarNotificaçãoAcompanhantesPago(Inscricao inscricao, Data.Entities.Usuario user)
    {
      Para = email;
      Titulo = "[GARNEZO] - Inscrição de Acompanhantes Finalizada - " + inscricao.Evento.Descricao;
      Texto = TextoNotificacaoAcompanhantes();
      return Enviar(true);
    }

    /// <summary>
    /// A null or empty reason picks the approval subject, and the body builder uses the same
    /// IsNullOrEmpty test, so subject and body always agree. A whitespace-only reason counts as a
    /// rejection.
    /// </summary>
    public void EnviarValidacaoGarnezo(string motivoReprovacao)
    {
      Para = email;
      Titulo = string.IsNullOrEmpty(motivoReprovacao) ? "[GARNEZO] - Documentação Aprovada" : "[GARNEZO] - Documentação reprovada";
      Texto = TextoValidacaoGarnezo(motivoReprovacao);
      Enviar(false);
    }

    /// <summary>
    /// Fixed notice with no parameters; only the greeting name varies.
    /// </summary>
    public void EnviarNotificacaoFimRepasse()
    {
      Para = email;
      Titulo = "[GARNEZO] - Repasse concluído";
      Texto = TextoNotificacaoFimRepasse();
      Enviar(false);
    }

    /// <summary>
    /// Same pattern as the transfer notice, with its own subject and body.
    /// </summary>
    public void EnviarNotificacaoFimCnab()
    {
      Para = email;
      Titulo = "[GARNEZO] - Cnab concluído";
      Texto = TextoNotificacaoFimCnab();
      Enviar(false);
    }

    /// <summary>
    /// Builds one of four bodies. A companion event returns early with a short text. On a home
    /// badge delivery event, a recorded choice gives a confirmation with notes, and no choice gives
    /// an invitation to update the profile while the deadline has not passed. If neither holds,
    /// nothing is added after the opening lines. An event without home delivery gets general notes.
    /// For example, no choice and a deadline of yesterday yields only the heading, greeting,
    /// received line and the shared closing.
    /// </summary>
    private string TextoNotificacaoInscricaoPaga(Inscricao inscricao, Data.Entities.Usuario user)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<html><head>");
      // Style block for this body only; the other builders use a 13px style.
      sb.Append("<style type='text/css'>* {font-size: 10px;} h1 {font-size: 14px;} a {color:#B80000;} .rodape{font-size:10px; margin-top:8px;}</style>");
      sb.Append("</head><body>");

      var evt = inscricao.Evento;
      sb.AppendFormat("<h1>{0}</h1>", evt.Descricao);
      // Greeting always includes the encoded name, even when it is blank, unlike the other
      // builders.
      sb.AppendFormat("<p>Olá {0}!</p>", WebUtility.HtmlEncode(nome));
      sb.Append("<p>Sua inscrição foi recebida com sucesso!</p>");

      // Returns here with its own closing, so none of the badge sections or the shared closing
      // below are added for companion events.
      if (evt.HasAcompanhantes)
      {
        sb.Append("<p>Aguardamos sua presença no Baile de Gala GARNEZO.<br />");
        sb.Append("Caso tenha alguma dúvida, por gentileza, entrar em contato através do telefone (11) 5555-0100.<br /><br /></p>");
        sb.Append("<p><strong>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</strong></p>");
        sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
        sb.Append("</body></html>");
        return sb.ToString();
      }

      // Home badge delivery is offered by the event; the registration's nullable choice then
      // selects the branch.
      if (evt.EntregaCrachaEmCasa)
      {
        // HasValue separates a recorded yes or no from a registrant who has not chosen yet.
        if (inscricao.ReceberCrachaEmCasa.HasValue)
        {
          if (inscricao.ReceberCrachaEmCasa.Value)
          {
            sb.Append("<p>Você optou por receber seu crachá/credencial em casa.<br /><br />Ele será enviado no endereço cadastrado no formulário de sua inscrição.<br /><br />");
            sb.Append("Caso não receba, solicitamos que entre em contato com a Central de Eventos Garnezo pelo telefone (11) 5555-0100 ou pelo email <a href='mailTo:contato@portal.example' >contato@portal.example</a></p>");
          }

          else
            sb.Append("<p>Você optou por NÃO receber seu crachá/credencial em casa.<br /><br />Você deverá retirar seu crachá/credencial na secretaria do evento.</p>");

          // Notes list shared by both recorded choices.
          sb.Append("<p><strong>Observações importantes:</strong></p>");
          sb.Append("<ul>");
          // Fee is rounded to two decimals and formatted as pt-BR currency, e.g. 150.5 gives R$
          // 150,50.
          sb.Append("<li>O congressista que não estiver de posse de seu crachá na entrada do evento, deverá solicitar emissão de 2ª via e deverá pagar uma taxa no valor de <strong>" + Math.Round(evt.ValorSegundaViaCracha, 2).ToString("C", new CultureInfo("pt-BR")) + "</strong></li>");
          sb.Append("<li>O material do congressista estará disponível na secretaria do evento.</li>");
          sb.Append("<li>Todos os profissionais não habilitados a prescreverem e dispensarem medicamentos participarão do evento utilizando crachá com a inscrição \"NÃO PRESCRITOR\".</li>");
          sb.Append("<li>Não será permitida a entrada de acompanhantes de congressistas na área das atividades científicas.</li>");          
          sb.Append("<li>De acordo com a RDC 96/2008 - as empresas farmacêuticas que possuem produtos com venda sob prescrição médica não podem entregar brindes ou amostras para os participantes inscritos na categoria acompanhante.</li>");
          sb.Append("<li>Não serão aceitos pedidos de devolução de importâncias pagas.</li>");
          sb.Append("</ul>");

          // Lattes advice appears only when the user has at least one association row whose
          // DataFim has no value. A null user skips it, but a non-null user needs a non-null
          // RelUsuarioAssociado.
          if (user != null && user.RelUsuarioAssociado.Any(x => x.DataFim.HasValue == false))
          {
            sb.Append("<p>É fortemente recomendável que o(a) senhor(a) insira e mantenha atualizado o seu currículo lattes no link <a href=\"http://lattes.cnpq.br/\">http://lattes.cnpq.br/</a> para análise da Comissão Científica</p>");
          }

          sb.Append("<p><strong>Atenção:</strong> Sua inscrição foi efetivada através de pagamento de boleto bancário / cartão de crédito ou através de patrocínio/cortesia.</p>");
        }
        else if (evt.DataLimiteEntregaCracha >= DateTime.Today)
        {
          sb.Append("<p>Evite filas e tenha acesso direto as salas de aula do congresso, recebendo o crachá/credencial antecipadamente em sua residência.<br />");
          sb.Append("Para usufruir deste benefício sem custo adicional, é imprescindível a atualização de seu cadastro.<br />");
          // Profile link carries the registration Id as a query parameter.
          sb.Append("<a href='http://portal.example/usuario/perfil/?inscricaoId=" + inscricao.Id + "'>Clique aqui.</a></p>");
          sb.Append("<p><strong>Importante:</strong></p>");
          sb.Append("<ul>");
          sb.Append("<li>Caso opte por receber o crachá/credencial em casa e não esteja de posse do mesmo na entrada do evento, será necessária a emissão de 2ª via no valor de R$ 150,00 (cento e cinquenta reais). No caso de perda ou extravio do crachá/credencial durante o evento, também será cobrada taxa de emissão de 2ª via.</li>");
          sb.Append("<li>A Central de Eventos Garnezo estará de posse dos comprovantes de todos os envios realizados (Aviso de Recebimento), na secretaria do evento.</li>");
          sb.Append("<li>O congressista que não estiver de posse de seu crachá na entrada do evento, deverá solicitar emissão de 2ª via e deverá pagar uma taxa no valor de <strong>" + Math.Round(evt.ValorSegundaViaCracha, 2).ToString("C", new CultureInfo("pt-BR")) + "</strong></li>");
          sb.Append("<li>No caso de perda ou extravio do crachá/credencial durante o evento, também será cobrada taxa de emissão de 2ª via.</li>");
          sb.Append("<li>O material do congressista estará disponível na secretaria do evento.</li>");
          sb.Append("<li>Todos os profissionais não habilitados a prescreverem e dispensarem medicamentos participarão do evento utilizando crachá com a inscrição \"NÃO PRESCRITOR\".</li>");
          sb.Append("<li>Não será permitida a entrada de acompanhantes de congressistas na área das atividades científicas.</li>");          
          sb.Append("<li>De acordo com a RDC 96/2008 - as empresas farmacêuticas que possuem produtos com venda sob prescrição médica não podem entregar brindes ou amostras para os participantes inscritos na categoria acompanhante.</li>");
          sb.Append("<li>Não serão aceitos pedidos de devolução de importâncias pagas.</li>");
          sb.Append("</ul>");
          // Value cannot throw here, because the branch condition is only true when the deadline
          // has a value.
          sb.Append("<p>Este benefício estará disponível até o dia " + evt.DataLimiteEntregaCracha.Value.ToString("dd/MM/yyyy") + ".</p>");
          // Same open-association test as the other branches, split into two ifs.
          if (user != null)
          {
            if (user.RelUsuarioAssociado.Any(x => x.DataFim.HasValue == false))
            {
              sb.Append("<p>É fortemente recomendável que o(a) senhor(a) insira e mantenha atualizado o seu currículo lattes no link <a href=\"http://lattes.cnpq.br/\">http://lattes.cnpq.br/</a> para análise da Comissão Científica</p>");
            }
          }

          sb.Append("<p><strong>Atenção:</strong> Sua inscrição foi efetivada através de patrocínio/cortesia.</p>");
        }
      }
      else
      {
        sb.Append("<p><strong>Observações importantes:</strong></p>");
        sb.Append("<ul>");
        sb.Append("<li>Todos os profissionais não habilitados a prescreverem e dispensarem medicamentos participarão do evento utilizando crachá com a inscrição \"NÃO PRESCRITOR\".</li>");
        sb.Append("<li>Não será permitida a entrada de acompanhantes de congressistas na área das atividades científicas.</li>");
        sb.Append("<li>De acordo com a RDC 96/2008 - as empresas farmacêuticas que possuem produtos com venda sob prescrição médica não podem entregar brindes ou amostras para os participantes inscritos na categoria acompanhante.</li>");
        sb.Append("<li>Não serão aceitos pedidos de devolução de importâncias pagas.</li>");
        sb.Append("</ul>");

        if (user != null && user.RelUsuarioAssociado.Any(x => x.DataFim.HasValue == false))
        {
          sb.Append("<p>É fortemente recomendável que o(a) senhor(a) insira e mantenha atualizado o seu currículo lattes no link <a href=\"http://lattes.cnpq.br/\">http://lattes.cnpq.br/</a> para análise da Comissão Científica</p>");
        }

        sb.Append("<p><strong>Atenção:</strong> Sua inscrição foi efetivada através de pagamento de boleto bancário / cartão de crédito ou através de patrocínio/cortesia.</p>");
      }

      // Shared closing for every path except the companion early return.
      sb.Append("<p><strong>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</strong></p>");
      sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
      sb.Append("</body></html>");

      return sb.ToString();
    }

    /// <summary>
    /// Short confirmation for added companions; takes no event data.
    /// </summary>
    private string TextoNotificacaoAcompanhantes()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<html><head>");
      sb.Append("<style>p {font-size: 13px} a {color:#B80000} .rodape{font-size:13px; margin-top:8px}</style>");
      sb.Append("</head><body>");
      // Blank name gives "Olá!", and a name such as Ana gives "Olá Ana!", with the name
      // HTML-encoded.
      sb.Append(String.Format("<p>Olá{0}!</p>", String.IsNullOrWhiteSpace(nome) ? String.Empty : " " + WebUtility.HtmlEncode(nome)));
      sb.Append("<p>Os acompanhantes foram adicionados com sucesso.</p>");
      sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
      sb.Append("</body></html>");
      return sb.ToString();
    }

    /// <summary>
    /// Fixed notice with greeting, message, automatic-mail note and signature, in the same layout
    /// as the recovery email.
    /// </summary>
    private string TextoNotificacaoFimCnab()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<html><head>");
      sb.Append("<style>p {font-size: 13px} a {color:#B80000} .rodape{font-size:13px; margin-top:8px}</style>");
      sb.Append("</head><body>");
      sb.Append(String.Format("<p>Olá{0}!</p>", String.IsNullOrWhiteSpace(nome) ? String.Empty : " " + WebUtility.HtmlEncode(nome)));
      sb.Append("<p>Um arquivo de cnab foi processado.</p>");
      sb.Append("<p>Caso você não tenha solicitado essa recuperação, não se preocupe, apenas desconsidere esse e-mail e sua senha não será alterada.</p>");
      sb.Append("<p><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
      sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
      sb.Append("</body></html>");
      return sb.ToString();
    }
    
    /// <summary>
    /// Same structure as the file processing notice above, with a different message line.
    /// </summary>
    private string TextoNotificacaoFimRepasse()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<html><head>");
      sb.Append("<style>p {font-size: 13px} a {color:#B80000} .rodape{font-size:13px; margin-top:8px}</style>");
      sb.Append("</head><body>");
      sb.Append(String.Format("<p>Olá{0}!</p>", String.IsNullOrWhiteSpace(nome) ? String.Empty : " " + WebUtility.HtmlEncode(nome)));
      sb.Append("<p>Um arquivo de repasse foi processado.</p>");
      sb.Append("<p>Caso você não tenha solicitado essa recuperação, não se preocupe, apenas desconsidere esse e-mail e sua senha não será alterada.</p>");
      sb.Append("<p><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
      sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
      sb.Append("</body></html>");
      return sb.ToString();
    }

    /// <summary>
    /// The URL is written both as the href and as the visible link text, so the raw link is shown
    /// in full.
    /// </summary>
    private string TextoTrocaDeSenha(string urlTrocaDeSenha)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<html><head>");
      sb.Append("<style>p {font-size: 13px} a {color:#B80000} .rodape{font-size:13px; margin-top:8px}</style>");
      sb.Append("</head><body>");
      sb.Append(String.Format("<p>Olá{0}!</p>", String.IsNullOrWhiteSpace(nome) ? String.Empty : " " + WebUtility.HtmlEncode(nome)));
      sb.Append("<p>Enviamos esse e-mail para você recuperar sua senha no sistema SGUn.</p>");
      sb.Append("<p>Para recuperar sua senha, acesse o link:</p>");
      // Both placeholders take the same argument, so href and text always match.
      sb.Append(String.Format("<p ><a href='{0}'>{0}</a><p>", urlTrocaDeSenha));
      sb.Append("<p>Caso você não tenha solicitado essa recuperação, não se preocupe, apenas desconsidere esse e-mail e sua senha não será alterada.</p>");
      sb.Append("<p><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
      sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
      sb.Append("</body></html>");
      return sb.ToString();
    }

    /// <summary>
    /// Greets an administrator, not the stored name. The user's name and current login and the new
    /// login are HTML-encoded before insertion.
    /// </summary>
    private string TextoTrocaDeCpf(Data.Entities.Usuario user, string newLogin)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<html><head>");
      sb.Append("<style>p {font-size: 13px} a {color:#B80000} .rodape{font-size:13px; margin-top:8px}</style>");
      sb.Append("</head><body>");
      sb.Append(String.Format("<p>Caro administrador.</p>"));
      sb.Append("<p>O usuário " + WebUtility.HtmlEncode(user.Nome) + ", CPF " + WebUtility.HtmlEncode(user.Login) + " solicitou a alteração de seu CPF para " + WebUtility.HtmlEncode(newLogin) + ".</p>");
      sb.Append("<p><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
      sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
      sb.Append("</body></html>");
      return sb.ToString();
    }

    /// <summary>
    /// Same layout as the CPF notice; texto is appended after two line breaks and followed by a
    /// period.
    /// </summary>
    private string TextoTrocaDeCategoria(Data.Entities.Usuario user, string texto)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<html><head>");
      sb.Append("<style>p {font-size: 13px} a {color:#B80000} .rodape{font-size:13px; margin-top:8px}</style>");
      sb.Append("</head><body>");
      sb.Append(String.Format("<p>Caro administrador.</p>"));
      sb.Append("<p>O usuário " + WebUtility.HtmlEncode(user.Nome) + ", CPF " + WebUtility.HtmlEncode(user.Login) + " solicitou a alteração de sua Categoria. Veja os detalhes da solicitação abaixo. <br /><br /> " + WebUtility.HtmlEncode(texto) + ".</p>");
      sb.Append("<p><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
      sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO<br /><a href=\"http://portal.example\">http://portal.example</a><br /><br /><img src=\"http://www.site.example/lib/assets/img/layout/sg_logo.png\" border=\"0\"></p>");
      sb.Append("</body></html>");
      return sb.ToString();
    }

    /// <summary>
    /// Builds a fragment with inline styles and no html or head wrapper, unlike the other builders.
    /// Each branch writes its own note and signature.
    /// </summary>
    private string TextoValidacaoGarnezo(string motivoReprovacao)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(String.Format("<p style='font-size:13px !important'>Olá{0}!</p>", String.IsNullOrWhiteSpace(nome) ? String.Empty : " " + WebUtility.HtmlEncode(nome)));
      sb.Append("<br/>");

      if (!string.IsNullOrEmpty(motivoReprovacao))
      {
        // The three placeholders hold the message, the label and the rejection reason, in that
        // order.
        sb.Append(string.Format("<p style='font-size:13px !important'>{0}<br/><br/><label>{1}</label><br/>{2}</p>", "Sua documentação foi reprovada pela GARNEZO.", "Motivo da Reprovação:", motivoReprovacao));
        sb.Append("<p style='font-size:12px !important'><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
        sb.Append("<p style='font-size:13px !important; margin-top:8px !important'>Atenciosamente,<br />SGUn - GARNEZO<br /><a href='http://portal.example' style='color:#B80000 !important'>http://portal.example</a><br /><img src='http://www.site.example/lib/assets/img/layout/sg_logo.png' border='0' style='margin-top:15px !important'></p>");
      }
      else
      {
        sb.Append(String.Format("<p style='font-size:13px !important'>Sua documentação foi aprovada pela GARNEZO.</p>"));
        sb.Append("<p style='font-size:12px !important'><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
        sb.Append("<p style='font-size:13px !important; margin-top:8px !important'>Atenciosamente,<br />SGUn - GARNEZO<br /><a href='http://portal.example' style='color:#B80000 !important'>http://portal.example</a><br /><img src='http://www.site.example/lib/assets/img/layout/sg_logo.png' border='0' style='margin-top:15px !important'></p>");
      }

      sb.Append("<br/>");
      return sb.ToString();
    }

    /// <summary>
    /// Returns only spacer markup, two line breaks around an empty bold paragraph; it is appended
    /// by the three senders that use it.
    /// </summary>
    private string Footer()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<br/>");
      sb.Append("<p><b></b></p>");
      sb.Append("<br/>");
      return sb.ToString();
    }
  }
}
