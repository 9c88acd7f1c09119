namespace DALMELIO.Extension.MidaDor.Util
{
    /// <summary>
    /// CA设备返回码（code），0000为成功
    /// </summary>
    public enum CodeEnum
    {
        成功 = 0,
        未检测到证书介质 = 1001,
        证书未登录 = 1002,
        容器不存在 = 1003,
        参数错误 = 1004,
        验证签名失败 = 1005,
        解密失败 = 1006,
        介质密钥文件无效 = 1007,
        中间件未响应 = 1008
    }
}
