namespace PDFConvert.Common
{
    /// <summary>
    /// 可以进行权限校验的。
    /// </summary>
    interface IPermissionCheckInterface
    {
        /// <summary>
        /// 校验权限
        /// </summary>
        /// <returns></returns>
        bool PermissionCheck();
    }
}
