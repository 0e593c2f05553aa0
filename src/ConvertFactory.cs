/*
 * Creates a converter by reflection, looking up a type in this assembly that is named after the
 * ConvertFormat member.
 */
using PDFConvert.Common.Enums;
using System;
using System.Reflection;
namespace PDFConvert.Common
{
    /// <summary>
    /// 工厂类
    /// </summary>
    public class ConvertFactory
    {
        /// <summary>
        /// 获取转换功能类对象
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static AbstractConvert CreateConvert(ConvertFormat format)
        {
            try
            {
                // Example: Pdf2Word looks up "PDFConvert.Common.Converters.Pdf2Word". A missing
                // type, a failed cast or a throwing constructor yields null.
                return (AbstractConvert)Assembly.GetExecutingAssembly().CreateInstance(string.Format("PDFConvert.Common.Converters.{0}", format));
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
