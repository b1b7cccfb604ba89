/*
 * Holds a data-only record for one entry, with its identifying values, dates, debit and credit
 * amounts, tax fields and reference fields, all as public get/set properties with no logic or
 * validation.
 */
namespace ImportSaftFac.Models
{
    using System;
    using ImportSaftFac.Library;

    /// <summary>
    /// The properties with an InfoFact_ or InfoDiario_ prefix form two separate groups of fields
    /// within the same record.
    /// </summary>
    public class IvaMovimentosModel
    {
        public string Nif { get; set; }

        public DateTime DataAtualizacao { get; set; }

        public string Ano { get; set; }

        public string Periodo { get; set; }

        public string Origem { get; set; }

        public int NumeroDiario { get; set; }

        public int NumeroGeral { get; set; }

        public int NumeroMovimento { get; set; }

        public string TipoMovimento { get; set; }

        public string Estado { get; set; }

        public DateTime DataMovimento { get; set; }

        public int Conta { get; set; }

        public decimal ValorMovimentoDebito { get; set; }

        public decimal ValorMovimentoCredito { get; set; }

        public decimal BaseIncidenciaDebito { get; set; }

        public decimal BaseIncidenciaCredito { get; set; }

        public string CodigoTaxa { get; set; }

        /// <summary>
        /// The nullable properties TaxaIvaPercentagem, TaxaIvaCoeficiente, ParcialPercentagem,
        /// Periodicidade and RefNumerario can hold no value. The other value-type properties always
        /// default to 0 or DateTime.MinValue.
        /// </summary>
        public decimal? TaxaIvaPercentagem { get; set; }

        public string CodigoMotivoIsencao { get; set; }

        public decimal? TaxaIvaCoeficiente { get; set; }

        public decimal? ParcialPercentagem { get; set; }

        /// <summary>
        /// This property is typed as a nullable DateTime, so it holds a date rather than a count or
        /// a code.
        /// </summary>
        public DateTime? Periodicidade { get; set; }

        public string Descricao { get; set; }

        public string DocumentoExterno { get; set; }

        public string Anulado { get; set; }

        public string Utilizador { get; set; }

        public string SubTipoMovimento { get; set; }

        public DateTime InfoFact_DataDocumento { get; set; }

        public int InfoFact_NumDocExt { get; set; }

        public string InfoFact_TipoOperacao { get; set; }

        public DateTime InfoDiario_DataDocumento { get; set; }

        public int InfoDiario_DocInterno { get; set; }

        public DateTime InfoDiario_DataVencimento { get; set; }

        public string InfoDiario_UnicoTipo { get; set; }

        public string InfoDiario_DocumentoExterno { get; set; }

        public string RefOrigem { get; set; }

        public int? RefNumerario { get; set; }
    }
}
