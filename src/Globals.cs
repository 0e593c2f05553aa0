/*
 * Holds process-wide static settings that any part of the program can read or change. These are
 * the exported image format, the watermark type and its non-member text, the payment request kind,
 * an app-loaded flag and a list of temporary file paths. SendBuriedCode is an assignable hook for
 * sending data-collection log codes; OnSendBuriedCode forwards a type and an argument list to it.
 */
using JiangXiaTech.Model;
using ValdeLia.Utility.SoftUtility;
using PDFConvert.Common.BllConvert;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;

namespace PDFConvert.Common
{
    /// <summary>
    /// 全局变量
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// 导出图片文件格式:jpg,png
        /// </summary>       
        public static PicFormat ExportImgFormat { get; set; } = PicFormat.JPG;

        /// <summary>
        /// 设置水印类型
        /// </summary>
        public static WaterSettingsType WaterSettings { get; set; } = WaterSettingsType.None;

        /// <summary>
        /// 非VIP水印
        /// </summary>
        public static string WaterContent { get; set; } = "晨星PDF转换器 会员去水印";

        /// <summary>
        /// 支付方式，使用不同的请求类型请求商品价格信息
        /// </summary>
        public static PaymentRequestEnum PaymentRequest { get; set; } = PaymentRequestEnum.TitleBox;

        /// <summary>
        /// 执行方法的委托
        /// </summary>
        public static Action<DataCollectionLogContentTypeEnum, List<object>> SendBuriedCode { get; set; }

        /// <summary>
        /// 执行发码委托
        /// </summary>
        /// <param name="type"></param>
        /// <param name="args"></param>
        public static void OnSendBuriedCode(DataCollectionLogContentTypeEnum type, List<object> args)
        {
            // The hook runs only if one has been assigned; with none set, the call does nothing
            // and args is ignored.
            SendBuriedCode?.Invoke(type, args);
        }

        /// <summary>
        /// App是否已经加载
        /// </summary>
        public static bool IsAppLoaded { get; set; } = false;

        /// <summary>
        /// 临时生成的文件集合
        /// </summary>
        public static List<string> TempFileList { get; set; } = new List<string>();

    }
}
