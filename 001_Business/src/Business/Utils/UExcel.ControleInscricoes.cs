/*
 * Builds a one-sheet .xls workbook comparing registrations of a congress with the congress of the
 * year before, and returns it as a byte array. Three blocks share the same rows: a per-sponsor
 * coupon list in columns 0 to 2, forecast counts under PREVISÃO in columns 4 to 6, and paid counts
 * under EFETIVAS in columns 8 to 10. The sponsor list and its padding create rows 1 to 15, which
 * the other blocks then fill by fixed index, and styling runs last because it looks cells up by
 * position. Every figure comes from an IQueryable, so each Count, Any or foreach runs its own
 * query.
 */
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.IO;
using System.Linq;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities;
using System.Data.Entity;
using LinqKit;
using System.Linq.Expressions;
using NPOI.SS.Util;

namespace Business.Utils
{
    public partial class UExcel
    {
        /// <summary>
        /// Returns null when no sponsored-coupon holder exists or the sponsor list is too long.
        /// congresso must be non-null because its Id and DataInicial are read first;
        /// congressoAnoAnterior may be null.
        /// </summary>
        internal byte[] ExportControleInscricoes(Evento congresso, Evento congressoAnoAnterior, DateTime? data, IQueryable<Cupom> cuponsPatrocinados, IQueryable<Cupom> cortesias, IQueryable<Inscricao> inscricoes, IQueryable<Cobranca> cobrancasPagas)
        {
            var congressoId = congresso.Id;
            var anoAtual = congresso.DataInicial.Year;
            // With no previous event both values become 0, so the previous-year heading shows 0
            // and every previous-year count filters on EventoId 0.
            var congressoAnteriorId = congressoAnoAnterior != null ? congressoAnoAnterior.Id : 0;
            var anoAnterior = congressoAnoAnterior != null ? congressoAnoAnterior.DataInicial.Year : 0;

            // HSSFWorkbook writes the binary .xls format, which allows at most 65,536 rows per
            // sheet.
            HSSFWorkbook workbook = new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Final");

            // This bold 12-point Calibri font goes into every style below except cellColumnA.
            IFont font = workbook.CreateFont();
            font.FontName = "Calibri";
            font.FontHeightInPoints = 12;
            font.Boldweight = (short)FontBoldWeight.Bold;

            ICellStyle white = workbook.CreateCellStyle();
            white.SetFont(font);
            white.BorderLeft = BorderStyle.Thin;
            white.BorderRight = BorderStyle.Thin;
            white.BorderTop = BorderStyle.Thin;
            white.BorderBottom = BorderStyle.Thin;
            white.Alignment = HorizontalAlignment.Center;

            // Each colored style comes from the class's CreateCellStyle helper given a hex color
            // string, then gets borders, centered text and the shared font.
            ICellStyle gray = CreateCellStyle(workbook, "#CCC");
            gray.BorderLeft = BorderStyle.Thin;
            gray.BorderRight = BorderStyle.Thin;
            gray.BorderTop = BorderStyle.Thin;
            gray.BorderBottom = BorderStyle.Thin;
            gray.Alignment = HorizontalAlignment.Center;
            gray.SetFont(font);

            // green alone has a medium bottom border; it is used for heading and total cells.
            ICellStyle green = CreateCellStyle(workbook, "#92D050");
            green.BorderLeft = BorderStyle.Thin;
            green.BorderRight = BorderStyle.Thin;
            green.BorderTop = BorderStyle.Thin;
            green.BorderBottom = BorderStyle.Medium;
            green.Alignment = HorizontalAlignment.Center;
            green.SetFont(font);

            ICellStyle blue = CreateCellStyle(workbook, "#FF9999");
            blue.BorderLeft = BorderStyle.Thin;
            blue.BorderRight = BorderStyle.Thin;
            blue.BorderTop = BorderStyle.Thin;
            blue.BorderBottom = BorderStyle.Thin;
            blue.Alignment = HorizontalAlignment.Center;
            blue.SetFont(font);

            ICellStyle dodge = CreateCellStyle(workbook, "#1E90FF");
            dodge.BorderLeft = BorderStyle.Thin;
            dodge.BorderRight = BorderStyle.Thin;
            dodge.BorderTop = BorderStyle.Thin;
            dodge.BorderBottom = BorderStyle.Thin;
            dodge.Alignment = HorizontalAlignment.Center;
            dodge.SetFont(font);

            ICellStyle greenPattern = CreateCellStyle(workbook, "#D8E4BC");
            greenPattern.BorderLeft = BorderStyle.Thin;
            greenPattern.BorderRight = BorderStyle.Thin;
            greenPattern.BorderTop = BorderStyle.Thin;
            greenPattern.BorderBottom = BorderStyle.Thin;
            greenPattern.Alignment = HorizontalAlignment.Center;
            greenPattern.SetFont(font);

            ICellStyle yellowPattern = CreateCellStyle(workbook, "#FFDAB9");
            yellowPattern.BorderLeft = BorderStyle.Thin;
            yellowPattern.BorderRight = BorderStyle.Thin;
            yellowPattern.BorderTop = BorderStyle.Thin;
            yellowPattern.BorderBottom = BorderStyle.Thin;
            yellowPattern.Alignment = HorizontalAlignment.Center;
            yellowPattern.SetFont(font);

            ICellStyle lightgreenPattern = CreateCellStyle(workbook, "#92CDDC");
            lightgreenPattern.BorderLeft = BorderStyle.Thin;
            lightgreenPattern.BorderRight = BorderStyle.Thin;
            lightgreenPattern.BorderTop = BorderStyle.Thin;
            lightgreenPattern.BorderBottom = BorderStyle.Thin;
            lightgreenPattern.Alignment = HorizontalAlignment.Center;
            lightgreenPattern.SetFont(font);

            // cellColumnA only adds thin borders and is used for the sponsor names in column 0.
            ICellStyle cellColumnA = workbook.CreateCellStyle();
            cellColumnA.BorderLeft = BorderStyle.Thin;
            cellColumnA.BorderRight = BorderStyle.Thin;
            cellColumnA.BorderTop = BorderStyle.Thin;
            cellColumnA.BorderBottom = BorderStyle.Thin;

            // Registrations with no coupon code, null and empty treated alike; the visitor, new,
            // pending and ESPONTÂNEAS figures start from this set, while the speaker figures start
            // from the unfiltered inscricoes.
            IQueryable<Inscricao> inscricoesBase = inscricoes.Where(x => (x.CodigoIdentificadorCupom == null) || (x.CodigoIdentificadorCupom == ""));
            IQueryable<Usuario> patrocinadoresAtuais = cuponsPatrocinados.Select(z => z.ResponsavelCupom).Distinct().OrderBy(x => x.Nome);
            // patrocinadoresAnteriores is built from the cortesias query, so column 0 lists
            // holders of sponsored and courtesy coupons alike.
            IQueryable<Usuario> patrocinadoresAnteriores = cortesias.Select(c => c.ResponsavelCupom).Distinct().OrderBy(x => x.Nome);
            // With a positive congressoId both lists keep only users holding a coupon of the
            // current or the previous event; with 0 no event filter applies.
            if (congressoId > 0)
            {
                patrocinadoresAtuais = patrocinadoresAtuais.Where(x => x.Cupoms.Any(z => z.EventoId == congressoId || z.EventoId == congressoAnteriorId)).OrderBy(x => x.Nome);
                patrocinadoresAnteriores = patrocinadoresAnteriores.Where(x => x.Cupoms.Any(z => z.EventoId == congressoId || z.EventoId == congressoAnteriorId)).OrderBy(x => x.Nome);
            }

            // Union drops duplicates, so a user holding both kinds of coupon gets a single row.
            IQueryable<Usuario> patrocinadores = patrocinadoresAtuais.Union(patrocinadoresAnteriores);

            // The 65,536 bound keeps the sponsor rows within the .xls sheet limit; patrocinadores
            // is counted again further down, each time as a new query.
            if (patrocinadoresAtuais.Any() && patrocinadores.Count() < 65536)
            {
                // Row 0 carries the headings of all three blocks. AutoSizeColumn measures only the
                // cells present when it is called, so these early calls are repeated once data
                // exists.
                var row1 = sheet.CreateRow(0);
                var cell0 = row1.CreateCell(0);
                cell0.SetCellValue("PATROCINADOR");
                sheet.AutoSizeColumn(0);

                var cell1 = row1.CreateCell(1);
                cell1.SetCellValue(anoAtual);
                sheet.AutoSizeColumn(1);

                var cell2 = row1.CreateCell(2);
                cell2.SetCellValue(anoAnterior);
                sheet.AutoSizeColumn(2);

                // i is the next free row and ends at the sponsor count plus 1. The totals come in
                // pairs: totalPatrocinadasAtual/Anterior stay as summed for the TOTAL row, while
                // totalAnoAtual/Anterior are later reduced by sponsored speakers for TOTAL GERAL.
                int i = 1;
                int totalAnoAtual = 0;
                int totalPatrocinadasAtual = 0;
                int totalPatrocinadasAnterior = 0;
                int totalAnoAnterior = 0;
                foreach (var p in patrocinadores)
                {
                    var row = sheet.CreateRow(i++);

                    // Counts come from the user's own Cupoms collection by event id, not from the
                    // cuponsPatrocinados or cortesias arguments.
                    int patrocinadasAnoAnterior = p.Cupoms.Count(x => x.EventoId == congressoAnteriorId);
                    int patrocinadasAnoAtual = p.Cupoms.Count(x => x.EventoId == congressoId);

                    var cell0Data = row.CreateCell(0);
                    cell0Data.SetCellValue(p.Nome.ToUpper());
                    cell0Data.CellStyle = cellColumnA;

                    var cell1Data = row.CreateCell(1);
                    cell1Data.SetCellValue(patrocinadasAnoAtual);
                    cell1Data.CellStyle = greenPattern;

                    var cell2Data = row.CreateCell(2);
                    cell2Data.SetCellValue(patrocinadasAnoAnterior);
                    cell2Data.CellStyle = yellowPattern;

                    totalAnoAtual += patrocinadasAnoAtual;
                    totalPatrocinadasAtual += patrocinadasAnoAtual;
                    totalPatrocinadasAnterior += patrocinadasAnoAnterior;
                    totalAnoAnterior += patrocinadasAnoAnterior;
                }

                // Guarantees rows 1 to 15 exist, because both later blocks call GetRow on them and
                // write without a null check. The length uses the current-sponsor count, never
                // above the union count, so it can only overshoot. Example: 4 sponsors, all
                // current, fill rows 1 to 4 and this loop creates rows 5 to 15.
                if (patrocinadoresAtuais.Count() < 15)
                {
                    for (int l = 0; l < 15 - patrocinadoresAtuais.Count(); l++)
                    {
                        sheet.CreateRow(i + l);
                    }
                }


                // TOTAL sits right after the last sponsor, at the union count plus 1; with 2
                // sponsors that is row 3, so the PATROCINADAS cells end up in the same row as
                // TOTAL.
                var row2 = sheet.CreateRow(patrocinadores.Count() + 1);
                var cell0TotalAtual = row2.CreateCell(0);
                cell0TotalAtual.SetCellValue("TOTAL");
                sheet.AutoSizeColumn(0);
                var cell1TotalAtual = row2.CreateCell(1);
                cell1TotalAtual.SetCellValue(totalPatrocinadasAtual);
                sheet.AutoSizeColumn(1);
                var cell2TotalAnterior = row2.CreateCell(2);
                cell2TotalAnterior.SetCellValue(totalPatrocinadasAnterior);
                sheet.AutoSizeColumn(2);

                // The labels written in column 4 below also serve the EFETIVAS block, which has
                // none of its own.
                var cellPrevisao = row1.CreateCell(4);
                cellPrevisao.SetCellValue("PREVISÃO");
                sheet.AutoSizeColumn(4);

                sheet.AddMergedRegion(new CellRangeAddress(0, 0, 4, 6));

                // Fixed layout: row 1 year headings, 3 PATROCINADAS, 4 CORTESIAS, 6 ESPONTÂNEAS, 8
                // NOVOS INSCRITOS, 10 VISITANTES, 13 to 15 speakers, 17 TOTAL GERAL; rows 5, 7, 9,
                // 11, 12 and 16 stay empty here.
                var row1Data = sheet.GetRow(1);
                var row3Data = sheet.GetRow(3);
                var row4Data = sheet.GetRow(4);
                var row6Data = sheet.GetRow(6);
                var row8Data = sheet.GetRow(8);
                var row10Data = sheet.GetRow(10);
                var row13Data = sheet.GetRow(13);
                var row14Data = sheet.GetRow(14);
                var row15Data = sheet.GetRow(15);

                // cell4 and cell5 are in columns 5 and 6, one index above their names; they get
                // their styles at the end.
                var cell4 = row1Data.CreateCell(5);
                cell4.SetCellValue(anoAtual);

                var cell5 = row1Data.CreateCell(6);
                cell5.SetCellValue(anoAnterior);

                // Category 16 with spontaneous association type, taken from the unfiltered
                // inscricoes so coupon users are included; each set is split below by coupon
                // origin.
                var palestrantesAnoAtual = inscricoes.Where(x => x.EventoId == congressoId && x.CategoriaAssociado == 16 && x.TipoAssociacao == TipoAssociacaoE.Espontaneo);
                var palestrantesAnoAnterior = inscricoes.Where(x => x.EventoId == congressoAnteriorId && x.CategoriaAssociado == 16 && x.TipoAssociacao == TipoAssociacaoE.Espontaneo);

                //PALESTRANTES PATROCINADOS
                var totalInscricoesPatrocinadoresPalestrantesAnoAtual = palestrantesAnoAtual.Count(x => cuponsPatrocinados.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                // A speaker counts as sponsored when its coupon code matches any code in
                // cuponsPatrocinados, of any event.
                var totalInscricoesPatrocinadoresPalestrantesAnoAnterior = palestrantesAnoAnterior.Count(x => cuponsPatrocinados.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));

                row13Data.CreateCell(4).SetCellValue("PALESTRANTES PATROCINADOS");
                row13Data.CreateCell(5).SetCellValue(totalInscricoesPatrocinadoresPalestrantesAnoAtual);
                row13Data.CreateCell(6).SetCellValue(totalInscricoesPatrocinadoresPalestrantesAnoAnterior);

                //PALESTRANTES CORTESIAS
                var totalInscricoesCortesiaPalestrantesAnoAtual = palestrantesAnoAtual.Count(x => cortesias.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                var totalInscricoesCortesiaPalestrantesAnoAnterior = palestrantesAnoAnterior.Count(x => cortesias.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                row14Data.CreateCell(4).SetCellValue("PALESTRANTES CORTESIAS");
                row14Data.CreateCell(5).SetCellValue(totalInscricoesCortesiaPalestrantesAnoAtual);
                row14Data.CreateCell(6).SetCellValue(totalInscricoesCortesiaPalestrantesAnoAnterior);

                //PALESTRANTES ESPONTÂNEAS
                var totalInscricoesEspontaneasPalestrantesAnoAtual = palestrantesAnoAtual.Count(x => x.CodigoIdentificadorCupom == "" || x.CodigoIdentificadorCupom == null);
                // These coupon-less speakers are also inside inscricoesBase, which is why
                // ESPONTÂNEAS subtracts them below.
                var totalInscricoesEspontaneasPalestrantesAnoAnterior = palestrantesAnoAnterior.Count(x => x.CodigoIdentificadorCupom == "" || x.CodigoIdentificadorCupom == null);
                row15Data.CreateCell(4).SetCellValue("PALESTRANTES ESPONTÂNEAS");
                row15Data.CreateCell(5).SetCellValue(totalInscricoesEspontaneasPalestrantesAnoAtual);
                row15Data.CreateCell(6).SetCellValue(totalInscricoesEspontaneasPalestrantesAnoAnterior);

                row3Data.CreateCell(4).SetCellValue("PATROCINADAS");
                // totalAnoAtual/Anterior lose the sponsored speakers here for TOTAL GERAL, while
                // the PATROCINADAS cells subtract them from the event's coupon count instead.
                // Example: 40 sponsored coupons and 5 sponsored speakers show 35.
                totalAnoAtual -= totalInscricoesPatrocinadoresPalestrantesAnoAtual;
                totalAnoAnterior -= totalInscricoesPatrocinadoresPalestrantesAnoAnterior;
                row3Data.CreateCell(5).SetCellValue(cuponsPatrocinados.Count(x => x.EventoId == congressoId) - totalInscricoesPatrocinadoresPalestrantesAnoAtual);
                row3Data.CreateCell(6).SetCellValue(cuponsPatrocinados.Count(x => x.EventoId == congressoAnteriorId) - totalInscricoesPatrocinadoresPalestrantesAnoAnterior);

                row4Data.CreateCell(4).SetCellValue("CORTESIAS");
                // CORTESIAS follows the same rule with the courtesy coupons and courtesy speakers.
                var cortesiaAnoAtualCount = cortesias.Count(x => x.EventoId == congressoId) - totalInscricoesCortesiaPalestrantesAnoAtual;
                var cortesiaAnoAnteriorCount = cortesias.Count(x => x.EventoId == congressoAnteriorId) - totalInscricoesCortesiaPalestrantesAnoAnterior;
                row4Data.CreateCell(5).SetCellValue(cortesiaAnoAtualCount);
                row4Data.CreateCell(6).SetCellValue(cortesiaAnoAnteriorCount);

                // Coupon-less registrations of category 15 with spontaneous association type; the
                // new and pending sets below exclude them.
                var visitantes = inscricoesBase.Where(x => x.EventoId == congressoId && x.CategoriaAssociado == 15 && x.TipoAssociacao == TipoAssociacaoE.Espontaneo);

                var visitantesAnoAnterior = inscricoesBase.Where(x => x.EventoId == congressoAnteriorId && x.CategoriaAssociado == 15 && x.TipoAssociacao == TipoAssociacaoE.Espontaneo);

                // Coupon-less, non-speaker registrations with a paid charge sharing their
                // TokenCobranca and paid on or after the event's DataInicial; Except removes
                // category-15 visitors, which would otherwise pass the category test.
                var novosInscritosEspontaneos = inscricoesBase.Where(x => x.EventoId == congressoId && x.CategoriaAssociado != 16
                                            && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento >= x.Evento.DataInicial))
                    .Except(visitantes);

                var novosInscritosAnoAnteriorEspontaneos = inscricoesBase.Where(x => x.EventoId == congressoAnteriorId && x.CategoriaAssociado != 16
                                            && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento >= x.Evento.DataInicial))
                    .Except(visitantesAnoAnterior);

                // Same set but paid before DataInicial; removing the new registrants first means a
                // registration with payments on both sides of the start date counts only as new.
                var pendentes = inscricoesBase.Where(x => x.EventoId == congressoId && x.CategoriaAssociado != 16
                                            && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento < x.Evento.DataInicial))
                    .Except(novosInscritosEspontaneos).Except(visitantes);

                var pendentesAnoAnterior = inscricoesBase.Where(x => x.EventoId == congressoAnteriorId && x.CategoriaAssociado != 16
                                            && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento < x.Evento.DataInicial))
                    .Except(novosInscritosAnoAnteriorEspontaneos).Except(visitantesAnoAnterior);

                row6Data.CreateCell(4).SetCellValue("ESPONTÂNEAS");
                // Every coupon-less registration of the event, visitors and new registrants
                // included, minus coupon-less speakers. Example: 150 such registrations including
                // 8 such speakers show 142.
                var espontaneasAnoAtualCount = inscricoesBase.Count(x => x.EventoId == congressoId) - totalInscricoesEspontaneasPalestrantesAnoAtual;
                var espontaneasAnoAnteriorCount = inscricoesBase.Count(x => x.EventoId == congressoAnteriorId) - totalInscricoesEspontaneasPalestrantesAnoAnterior;
                row6Data.CreateCell(5).SetCellValue(espontaneasAnoAtualCount);
                row6Data.CreateCell(6).SetCellValue(espontaneasAnoAnteriorCount);

                row8Data.CreateCell(4).SetCellValue("NOVOS INSCRITOS");
                row8Data.CreateCell(5).SetCellValue(novosInscritosEspontaneos.Count());
                row8Data.CreateCell(6).SetCellValue(novosInscritosAnoAnteriorEspontaneos.Count());

                row10Data.CreateCell(4).SetCellValue("VISITANTES");
                row10Data.CreateCell(5).SetCellValue(visitantes.Count());
                row10Data.CreateCell(6).SetCellValue(visitantesAnoAnterior.Count());

                // Row 17 exists already only when a sponsor or the TOTAL row reached it; otherwise
                // it is created here.
                var row17Data = sheet.GetRow(17) ?? sheet.CreateRow(17);

                var cell4TotalCriadoTexto = row17Data.CreateCell(4);
                cell4TotalCriadoTexto.SetCellValue("TOTAL GERAL");
                // Adds ESPONTÂNEAS, all speakers, CORTESIAS and the sponsor coupon total net of
                // sponsored speakers; visitors, new and pending are subsets of ESPONTÂNEAS and are
                // not added. Example: 142 + 10 + 25 + 35 = 212.
                int totalAtual = espontaneasAnoAtualCount + palestrantesAnoAtual.Count() + cortesiaAnoAtualCount + totalAnoAtual;
                int totalAnterior = espontaneasAnoAnteriorCount + palestrantesAnoAnterior.Count() + cortesiaAnoAnteriorCount + totalAnoAnterior;

                var cell5TotalCriado = row17Data.CreateCell(5);
                cell5TotalCriado.SetCellValue(totalAtual);

                var cell6TotalCriado = row17Data.CreateCell(6);
                cell6TotalCriado.SetCellValue(totalAnterior);

                var cell8 = row1.CreateCell(8);
                cell8.SetCellValue("EFETIVAS");
                sheet.AutoSizeColumn(8);

                CellRangeAddress cr = new CellRangeAddress(0, 0, 8, 10);
                sheet.AddMergedRegion(cr);

                var row1DataEfetivas = sheet.GetRow(1);
                var row3DataEfetivas = sheet.GetRow(3);
                var row4DataEfetivas = sheet.GetRow(4);
                var row6DataEfetivas = sheet.GetRow(6);
                var row8DataEfetivas = sheet.GetRow(8);
                var row10DataEfetivas = sheet.GetRow(10);
                var row13DataEfetivas = sheet.GetRow(13);
                var row14DataEfetivas = sheet.GetRow(14);
                var row15DataEfetivas = sheet.GetRow(15);

                // The cutoff defaults to the current local time; column 9 uses the same moment one
                // year earlier for the previous event, and column 10 the previous event with no
                // date limit.
                var date = data.HasValue ? data.Value : DateTime.Now;
                var datePast = date.AddYears(-1);

                // Date headings use the current culture's short date pattern.
                row1DataEfetivas.CreateCell(8).SetCellValue(date.ToShortDateString());
                row1DataEfetivas.CreateCell(9).SetCellValue(datePast.ToShortDateString());
                row1DataEfetivas.CreateCell(10).SetCellValue(anoAnterior);

                // A paid speaker needs a non-null token and a Pago-list charge with that token
                // settled by the column's cutoff; the column 10 set drops the date condition.
                var palestrantesPagosAnoAtual = palestrantesAnoAtual.Where(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento <= date));
                var palestrantesPagosAnoDatePast = palestrantesAnoAnterior.Where(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento <= datePast));
                var palestrantesPagosAnoAnterior = palestrantesAnoAnterior.Where(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca));

                var totalPalestrantesPatrocinadasAnoAtual = palestrantesPagosAnoAtual.Count(x => cuponsPatrocinados.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                var totalPalestrantesPatrocinadasAnoDatePast = palestrantesPagosAnoDatePast.Count(x => cuponsPatrocinados.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                // Column 10 of the sponsored and courtesy speaker rows counts from
                // palestrantesAnoAnterior, not from the paid subset used by columns 8 and 9.
                var totalPalestrantesPatrocinadasAnoAnterior = palestrantesAnoAnterior.Count(x => cuponsPatrocinados.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                var totalPalestrantesCortesiaAnoAtual = palestrantesPagosAnoAtual.Count(x => cortesias.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                var totalPalestrantesCortesiaAnoDatePast = palestrantesPagosAnoDatePast.Count(x => cortesias.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                var totalPalestrantesCortesiaAnoAnterior = palestrantesAnoAnterior.Count(x => cortesias.Select(c => c.CodigoIdentificador).Contains(x.CodigoIdentificadorCupom));
                // Coupon-less speaker counts apply no payment or date filter, so columns 9 and 10
                // hold equal values and column 8 equals the PREVISÃO figure in row 15.
                var totalPalestrantesEspontaneasAnoAtual = palestrantesAnoAtual.Count(x => x.CodigoIdentificadorCupom == "" || x.CodigoIdentificadorCupom == null);
                var totalPalestrantesEspontaneasAnoDatePast = palestrantesAnoAnterior.Count(x => x.CodigoIdentificadorCupom == "" || x.CodigoIdentificadorCupom == null);
                var totalPalestrantesEspontaneasAnoAnterior = palestrantesAnoAnterior.Count(x => x.CodigoIdentificadorCupom == "" || x.CodigoIdentificadorCupom == null);

                row13DataEfetivas.CreateCell(8).SetCellValue(totalPalestrantesPatrocinadasAnoAtual);
                row13DataEfetivas.CreateCell(9).SetCellValue(totalPalestrantesPatrocinadasAnoDatePast);
                row13DataEfetivas.CreateCell(10).SetCellValue(totalPalestrantesPatrocinadasAnoAnterior);

                row14DataEfetivas.CreateCell(8).SetCellValue(totalPalestrantesCortesiaAnoAtual);
                row14DataEfetivas.CreateCell(9).SetCellValue(totalPalestrantesCortesiaAnoDatePast);
                row14DataEfetivas.CreateCell(10).SetCellValue(totalPalestrantesCortesiaAnoAnterior);

                row15DataEfetivas.CreateCell(8).SetCellValue(totalPalestrantesEspontaneasAnoAtual);
                row15DataEfetivas.CreateCell(9).SetCellValue(totalPalestrantesEspontaneasAnoDatePast);
                row15DataEfetivas.CreateCell(10).SetCellValue(totalPalestrantesEspontaneasAnoAnterior);

                // Counts paid charges rather than registrations: a charge qualifies when its
                // discount coupon code belongs to a sponsored coupon of the matching event, its
                // status is Pago and, for columns 8 and 9, it was paid by the cutoff. Sponsored
                // speakers are not subtracted here.
                var totalPatrocinadasPagasAnoAtual = cobrancasPagas.Count(c => cuponsPatrocinados.Any(x => x.CodigoIdentificador == c.CodigoIdentificadorCupomDesconto && x.EventoId == congressoId) && c.StatusCobranca == StatusCobranca.Pago && c.Pagamento.Recebivel.DataPagamento <= date);
                var totalPatrocinadasPagasAnoDatePast = cobrancasPagas.Count(c => cuponsPatrocinados.Any(x => x.CodigoIdentificador == c.CodigoIdentificadorCupomDesconto && x.EventoId == congressoAnteriorId) && c.StatusCobranca == StatusCobranca.Pago && c.Pagamento.Recebivel.DataPagamento <= datePast);
                var totalPatrocinadasPagasAnoAnterior = cobrancasPagas.Count(c => cuponsPatrocinados.Any(x => x.CodigoIdentificador == c.CodigoIdentificadorCupomDesconto && x.EventoId == congressoAnteriorId) && c.StatusCobranca == StatusCobranca.Pago);

                row3DataEfetivas.CreateCell(8).SetCellValue(totalPatrocinadasPagasAnoAtual);
                row3DataEfetivas.CreateCell(9).SetCellValue(totalPatrocinadasPagasAnoDatePast);
                row3DataEfetivas.CreateCell(10).SetCellValue(totalPatrocinadasPagasAnoAnterior);

                // Courtesy charges follow the same rule against the cortesias coupons.
                var totalCortesiasPagasAnoAtual = cobrancasPagas.Count(c => cortesias.Any(x => x.CodigoIdentificador == c.CodigoIdentificadorCupomDesconto && x.EventoId == congressoId) && c.StatusCobranca == StatusCobranca.Pago && c.Pagamento.Recebivel.DataPagamento <= date);
                var totalCortesiasPagasAnoDatePast = cobrancasPagas.Count(c => cortesias.Any(x => x.CodigoIdentificador == c.CodigoIdentificadorCupomDesconto && x.EventoId == congressoAnteriorId) && c.StatusCobranca == StatusCobranca.Pago && c.Pagamento.Recebivel.DataPagamento <= datePast);
                var totalCortesiasPagasAnoAnterior = cobrancasPagas.Count(c => cortesias.Any(x => x.CodigoIdentificador == c.CodigoIdentificadorCupomDesconto && x.EventoId == congressoAnteriorId) && c.StatusCobranca == StatusCobranca.Pago);

                row4DataEfetivas.CreateCell(8).SetCellValue(totalCortesiasPagasAnoAtual);
                row4DataEfetivas.CreateCell(9).SetCellValue(totalCortesiasPagasAnoDatePast);
                row4DataEfetivas.CreateCell(10).SetCellValue(totalCortesiasPagasAnoAnterior);

                // Row 6 of EFETIVAS, under the ESPONTÂNEAS label, holds pending registrations
                // whose token has a charge paid by the cutoff; column 10 drops the date condition.
                var totalPendentesAnoAtual = pendentes.Count(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento <= date));
                var totalPendentesAnoDatePast = pendentesAnoAnterior.Count(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento <= datePast));
                var totalPendentesAnoAnterior = pendentesAnoAnterior.Count(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca));

                row6DataEfetivas.CreateCell(8).SetCellValue(totalPendentesAnoAtual);
                row6DataEfetivas.CreateCell(9).SetCellValue(totalPendentesAnoDatePast);
                row6DataEfetivas.CreateCell(10).SetCellValue(totalPendentesAnoAnterior);

                // New registrants use the same token and cutoff test; Count runs on these queries
                // both here and in the total below.
                var novosInscritosEfetivosAnoAtual = novosInscritosEspontaneos.Where(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento <= date));
                var novosInscritosEfetivosAnoDatePast = novosInscritosAnoAnteriorEspontaneos.Where(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca && c.Pagamento.Recebivel.DataPagamento <= datePast));
                var novosInscritosEfetivosAnoAnterior = novosInscritosAnoAnteriorEspontaneos.Where(x => x.TokenCobranca != null && cobrancasPagas.Any(c => c.TokenCobranca == x.TokenCobranca));

                row8DataEfetivas.CreateCell(8).SetCellValue(novosInscritosEfetivosAnoAtual.Count());
                row8DataEfetivas.CreateCell(9).SetCellValue(novosInscritosEfetivosAnoDatePast.Count());
                row8DataEfetivas.CreateCell(10).SetCellValue(novosInscritosEfetivosAnoAnterior.Count());

                // Visitors are gated on DataCadastro rather than a payment, and column 10 takes
                // every previous-event visitor.
                var visitantesEfetivosAnoAtual = visitantes.Where(x => x.DataCadastro <= date);
                var visitantesEfetivosAnoDatePast = visitantesAnoAnterior.Where(x => x.DataCadastro <= datePast);
                var visitantesEfetivosAnoAnterior = visitantesAnoAnterior;

                row10DataEfetivas.CreateCell(8).SetCellValue(visitantesEfetivosAnoAtual.Count());
                row10DataEfetivas.CreateCell(9).SetCellValue(visitantesEfetivosAnoDatePast.Count());
                row10DataEfetivas.CreateCell(10).SetCellValue(visitantesEfetivosAnoAnterior.Count());

                // Each EFETIVAS total sums its column's visitors, new, paid speakers, pending,
                // courtesy charges and sponsored charges. Example: 30 + 50 + 9 + 40 + 20 + 33 =
                // 182.
                var totalGeral = visitantesEfetivosAnoAtual.Count() + novosInscritosEfetivosAnoAtual.Count() + palestrantesPagosAnoAtual.Count() + totalPendentesAnoAtual + totalCortesiasPagasAnoAtual + totalPatrocinadasPagasAnoAtual;
                var totalGeralAnoDatePast = visitantesEfetivosAnoDatePast.Count() + novosInscritosEfetivosAnoDatePast.Count() + palestrantesPagosAnoDatePast.Count() + totalPendentesAnoDatePast + totalCortesiasPagasAnoDatePast + totalPatrocinadasPagasAnoDatePast;
                var totalGeralAnoAnterior = visitantesEfetivosAnoAnterior.Count() + novosInscritosEfetivosAnoAnterior.Count() + palestrantesPagosAnoAnterior.Count() + totalPendentesAnoAnterior + totalCortesiasPagasAnoAnterior + totalPatrocinadasPagasAnoAnterior;

                var totalGeralTal = row17Data.CreateCell(8);
                totalGeralTal.SetCellValue(totalGeral);

                var totalGeralAnoDaAtePassado = row17Data.CreateCell(9);
                totalGeralAnoDaAtePassado.SetCellValue(totalGeralAnoDatePast);

                var totalGeralAnoAnt = row17Data.CreateCell(10);
                totalGeralAnoAnt.SetCellValue(totalGeralAnoAnterior);

                // Styles are assigned only now, when every cell exists, because the loops below
                // use GetCell, which returns null for cells never created.
                cell0.CellStyle = gray;
                cell1.CellStyle = green;
                cell2.CellStyle = blue;
                cell0TotalAtual.CellStyle = gray;
                cell1TotalAtual.CellStyle = green;
                cell2TotalAnterior.CellStyle = blue;
                cellPrevisao.CellStyle = gray;
                cell4.CellStyle = green;
                cell5.CellStyle = blue;
                // The test holds for rows 3, 4, 6, 8, 10, 13, 14 and 15, exactly the rows given
                // cells in columns 4 to 6, so GetCell never meets a missing cell; a new row in the
                // layout needs this test updated too.
                for (int r = 3; r <= 15; r++)
                {
                    for (int c = 4; c <= 6; c++)
                    {
                        IRow rowData = sheet.GetRow(r);
                        if ((r % 2 == 0 && r != 12) || r == 3 || r == 13 || r == 15)
                            rowData.GetCell(c).CellStyle = white;
                    }
                }
                cell4TotalCriadoTexto.CellStyle = green;
                cell5TotalCriado.CellStyle = green;
                cell6TotalCriado.CellStyle = blue;
                cell8.CellStyle = gray;

                row1DataEfetivas.GetCell(8).CellStyle = green;
                row1DataEfetivas.GetCell(9).CellStyle = dodge;
                row1DataEfetivas.GetCell(10).CellStyle = blue;

                // Here cl walks the rows and r the columns 8 to 10, with the same row test as
                // above; each column gets its own fill.
                for (int cl = 3; cl <= 15; cl++)
                {
                    for (int r = 8; r <= 10; r++)
                    {
                        IRow rowData = sheet.GetRow(cl);
                        if ((cl % 2 == 0 && cl != 12) || cl == 3 || cl == 13 || cl == 15)
                        {
                            if (r == 8)
                            {
                                rowData.GetCell(r).CellStyle = greenPattern;
                            }
                            if (r == 9)
                            {
                                rowData.GetCell(r).CellStyle = lightgreenPattern;
                            }
                            if (r == 10)
                            {
                                rowData.GetCell(r).CellStyle = yellowPattern;
                            }
                        }
                    }
                }

                totalGeralTal.CellStyle = green;

                totalGeralAnoDaAtePassado.CellStyle = dodge;

                totalGeralAnoAnt.CellStyle = blue;

                // Autosizing runs after all values and styles are set so widths reflect the final
                // content.
                sheet.AutoSizeColumn(8);
                sheet.AutoSizeColumn(9);
                sheet.AutoSizeColumn(10);
                sheet.AutoSizeColumn(4);
                sheet.AutoSizeColumn(5);
                sheet.AutoSizeColumn(6);

                sheet.GetRow(1).HeightInPoints = sheet.DefaultRowHeightInPoints;

                // Serializes the workbook in memory and returns the bytes of the .xls file.
                MemoryStream file = new MemoryStream();
                workbook.Write(file);
                return file.ToArray();

            }
            else
            {
                // Callers receive null, not an empty workbook, when the guard fails.
                return null;
            }
        }
    }
}
