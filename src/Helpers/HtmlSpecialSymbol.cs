namespace MIVETRO.Web.Helpers
{
    /// <summary>
    /// HTML中显示特殊显示的字符操作
    /// </summary>   
    struct HtmlSpecialSymbol
    {
        /// <summary>
        /// 特殊符号
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 实体 
        /// </summary>
        public string NamedEntity { get; set; }

        /// <summary>
        /// 十进制实体
        /// </summary>
        public string DecimalEncoding { get; set; }
    }
}
