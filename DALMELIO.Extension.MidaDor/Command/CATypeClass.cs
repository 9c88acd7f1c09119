namespace DALMELIO.Extension.MidaDor.Command
{
    /// <summary>
    /// Holds the chosen CA method and name as process-wide static state shared by all callers.
    /// </summary>
    public static class CATypeClass
    {
        /// <summary>
        /// 选择的CA方式
        /// </summary>
        public static SelectCA.CA方式类型 选择的CA方式;

        /// <summary>
        /// CA名称
        /// </summary>
        public static string RHCA_Name { get; set; }
    }
}
