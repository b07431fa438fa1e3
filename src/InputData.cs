using System;
namespace Integrator
{
    /// <summary>
    /// Plain data holder with public mutable fields and no checks; unset strings stay null and
    /// unset numbers stay zero.
    /// </summary>
    public class ldpTTTitulo
    {
        public string codEstabel;
        public int codEmitente;
        public string nrDocto;
        public decimal valor;
        /// <summary>
        /// Defaults to DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime dtTrans;

    }
    /// <summary>
    /// These decimals are stored separately; nothing here sums them or divides by quantidade.
    /// </summary>
    public class ldpMovtoEstoq
    {
        public decimal valorMatM;
        public decimal valorMobM;
        public decimal valorGgfM;
        public decimal quantidade;

    }
    public class ldpItemEstab
    {
        public decimal valUnitMatM;
        public decimal valUnitMobM;
        public decimal valUnitGgfM;
    }
    /// <summary>
    /// qtFaturada and vlFaturada are kept apart; no per-unit figure is derived here.
    /// </summary>
    public class ldpItNotaFisc
    {
        public decimal qtFaturada;
        public string natOperacao;
        public decimal vlFaturada;
    }
    public class ldpItem
    {
        public decimal pesoLiquido;
        public int fmCodigo;
    }
}
