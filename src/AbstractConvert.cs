/*
 * Wraps format conversions with shared bookkeeping and answers per-format questions about inputs
 * and outputs. The public Convert overloads mark items as started and run a permission gate. If
 * the gate passes, they call the abstract conversion that a subclass implements; if it does not,
 * they reset the items. They record any exception on the items, with a signature-field check for
 * PDF converters, and trim memory in every case. InitPageList fills an item's page list and page
 * count from its saved range, capped for users without full permissions. GetFilePath joins an
 * output folder, the source name and the suffix that GetFileOutputFormat gives for the current
 * converter. The switch helpers map each ConvertFormat to a dialog filter, a label, an
 * allowed-extension check, an output suffix or a display list.
 */
using Aspose.Pdf.Annotations;
using Aspose.Pdf.Forms;
using ValdeLia.Helper;
using JiangXiaTech.Model;
using ValdeLia.Utility.General;
using ValdeLia.Utility.SoftUtility;
using PDFConvert.Common.BllConvert;
using PDFConvert.Common.Converters;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PDFConvert.Common
{
    /// <summary>
    /// 转换器抽象基类
    /// </summary>
    public abstract class AbstractConvert : IPermissionCheckInterface
    {
        /// <summary>
        /// 真正转换过程
        /// </summary>
        /// <param name="itemInfo"></param>
        protected abstract void Convert(ItemInfomation itemInfo);

        /// <summary>
        /// 合并时用到
        /// </summary>
        /// <param name="itemInfos"></param>
        protected abstract void Convert(ItemInfomation[] itemInfos);

        /// <summary>
        /// 返回当前转换文件的页数
        /// </summary>
        /// <param name="itemInfo"></param>
        public abstract int GetPageCount(ItemInfomation itemInfo);

        /// <summary>
        /// 通知内存释放
        /// </summary>
        /// <param name="proc"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        protected static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        /// <summary>
        /// 当前执行是否完成
        /// </summary>
        public bool IsFinished { get; set; }

        /// <summary>
        /// 是否转换为非会员手，转换后会添加水印提示，会员无水印
        /// </summary>
        public virtual bool IsNeedToAddStamp { get; set; }

        /// <summary>
        /// 当权限校验失败后，执行的委托
        /// </summary>
        public virtual Action ActionForNonmember { get; set; }

        /// <summary>
        /// 权限校验失败时返回的结果决定，是否继续执行
        /// </summary>
        public virtual bool IsContinueWhenReturnFalse { get; set; } = true;

        /// <summary>
        /// When IsNeedToCheck is true, the check is treated as failed: ActionForNonmember runs if
        /// one is set, and the result is IsContinueWhenReturnFalse. When IsNeedToCheck is false, it
        /// returns true without invoking anything.
        /// </summary>
        public virtual bool PermissionCheck()
        {
            if (IsNeedToCheck)
            {
                ActionForNonmember?.Invoke();
                // IsContinueWhenReturnFalse defaults to true, so by default the conversion still
                // proceeds after the nonmember callback has run.
                return IsContinueWhenReturnFalse;
            }
            return true;
        }

        /// <summary>
        /// This defaults to true, so with neither property changed, every Convert call invokes the
        /// nonmember callback and still continues.
        /// </summary>
        public virtual bool IsNeedToCheck { get; set; } = true;

        /// <summary>
        /// 转换 返回 true 成功 返回 false 失败
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        public bool Convert(ItemInfomation itemInfo, ref string err)
        {
            // Returns true only when the gate lets the call through and the subclass conversion
            // returns without throwing. err is assigned only in the catch path, so a denied gate
            // returns false with err unchanged.
            try
            {
                // Status becomes Start before the gate runs, so the denied branch below must put
                // it back to Ready.
                itemInfo.Status = StatusType.Start;
                if (PermissionCheck())
                    Convert(itemInfo);
                else
                {
                    // A denied item is left as if it had never started: progress 0 and status
                    // Ready.
                    itemInfo.PersentValue = 0;
                    itemInfo.Status = StatusType.Ready;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The original message is captured first. For PDF converters, the block below may
                // replace it when the source file holds a signature field.
                err = ex.Message;
                itemInfo.Error = ex;
                // The full exception text, including the stack trace, is logged once here, before
                // the signature check can change the reported message.
                LogHelper.WriteLog(ex.ToString(), false);
                // Only PDFBase converters reopen the source with Aspose.Pdf to inspect its form
                // fields. Other converters report the exception unchanged.
                if (itemInfo.Converter is PDFBase)
                {
                    try
                    {
                        // The using block disposes the reopened document. If opening or
                        // enumerating it throws, the inner catch puts back the original message
                        // and exception.
                        using (Aspose.Pdf.Document pdfDocument = new Aspose.Pdf.Document(itemInfo.SourceFilePath))
                        {
                            // Every signature field found overwrites err and Error with the same
                            // message; with no signature field, err and Error keep the original
                            // exception.
                            foreach (WidgetAnnotation annotation in pdfDocument.Form)
                            {
                                if (annotation is SignatureField)
                                {
                                    err = "文件不允许被编辑";
                                    itemInfo.Error = new Exception(err);
                                }
                            }
                        }
                    }
                    catch
                    {
                        err = ex.Message;
                        itemInfo.Error = ex;
                    }
                }
                else
                {
                    err = ex.Message;
                    itemInfo.Error = ex;
                }
                // Set on every failure path, so the caller sees Error status.
                itemInfo.Status = StatusType.Error;
                return false;
            }
            finally
            {
                // The finally block runs on every return path, including the denied-gate return
                // and the catch, so each call ends with a collection and a working-set trim.
                FlushMemory();
            }
        }

        /// <summary>
        /// 同上
        /// </summary>
        /// <param name="itemInfos"></param>
        /// <returns></returns>
        public bool Convert(ItemInfomation[] itemInfos, ref string err)
        {
            // This is the merge counterpart of the single-item overload. The whole array goes to
            // one abstract conversion, so a single exception marks every item as Error.
            try
            {
                // Every item moves to Start before the one permission check that covers the whole
                // batch.
                foreach (ItemInfomation itemInfo in itemInfos)
                    itemInfo.Status = StatusType.Start;
                if (PermissionCheck())
                    Convert(itemInfos);
                else
                {
                    // A denied gate resets every item to Ready with progress 0 and returns false
                    // with err unchanged.
                    foreach (ItemInfomation itemInfo in itemInfos)
                    {
                        itemInfo.Status = StatusType.Ready;
                        itemInfo.PersentValue = 0;
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Each item receives the same exception. For PDF converters, each item's source
                // file is reopened separately to look for signature fields.
                foreach (ItemInfomation itemInfo in itemInfos)
                {
                    itemInfo.Error = ex;
                    if (itemInfo.Converter is PDFBase)
                    {
                        try
                        {
                            using (Aspose.Pdf.Document pdfDocument = new Aspose.Pdf.Document(itemInfo.SourceFilePath))
                            {
                                foreach (WidgetAnnotation annotation in pdfDocument.Form)
                                {
                                    if (annotation is SignatureField)
                                    {
                                        // Each signature field found overwrites both err and this
                                        // item's Error with the edit-forbidden message and logs
                                        // the exception.
                                        err = "文件不允许被编辑";
                                        itemInfo.Error = new Exception(err);
                                        LogHelper.WriteLog(ex.ToString(), false);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // If a source file cannot be opened or read, that item falls back to
                            // the original exception.
                            err = ex.Message;
                            itemInfo.Error = ex;
                            LogHelper.WriteLog(ex.ToString(), false);
                        }
                    }
                    else
                    {
                        err = ex.Message;
                        itemInfo.Error = ex;
                        LogHelper.WriteLog(ex.ToString(), false);
                    }
                    // Every item ends as Error, whichever branch set its Error.
                    itemInfo.Status = StatusType.Error;
                }
                // err is set back to the original message after the loop. The signature-field text
                // therefore stays only in the Error of the items it was set on, not in err.
                err = ex.Message;
                LogHelper.WriteLog(ex.ToString(), false);
                return false;
            }
            finally
            {
                FlushMemory();
            }
        }

        /// <summary>
        /// 获取转换后文件的路径
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        protected string GetFilePath(ItemInfomation itemInfo)
        {
            // An explicit FileConvertOutputPath is returned as is. Otherwise the name is built
            // from the FileConvertPath folder, the source file's base name and the output format
            // of SystemInfos.Singleton.CurrentConverter.
            if (!string.IsNullOrWhiteSpace(itemInfo.FileConvertOutputPath))
                return itemInfo.FileConvertOutputPath;
            string path = itemInfo.FileConvertPath;
            string fileName = System.IO.Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath);
            // The result is either a plain extension such as ".txt" or a suffix that carries its
            // own extension, such as "_压缩.pdf".
            string ext = GetFileOutputFormat(SystemInfos.Singleton.CurrentConverter);
            string nameSuffix = string.Empty;
            // Format suffixes such as "_压缩.pdf" do not start with a dot; they are split into a
            // name suffix and an extension. Example: "_压缩.pdf" gives nameSuffix "_压缩" and ext
            // ".pdf".
            if (!ext.StartsWith("."))
            {
                // For "_PDF分割" there is no extension, so suffixExt is empty and nameSuffix keeps the
                // whole suffix while ext becomes empty.
                string suffixExt = System.IO.Path.GetExtension(ext);
                // Path.GetExtension takes the text from the last dot. A timestamped suffix such as
                // the merge one therefore splits at ".pdf", and the underscore and timestamp part
                // goes into nameSuffix.
                nameSuffix = ext.Substring(0, ext.Length - suffixExt.Length);
                ext = suffixExt;
            }

            // A backslash is appended only when it is missing, so a folder that already ends in
            // one is not doubled.
            if (!path.EndsWith(@"\"))
                path += @"\";
            return path.GetUniquePath(fileName, ext, nameSuffix, 1, true);
        }

        /// <summary>
        /// 设置转换范围
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <param name="isAddAllToList">true添加所有页面到转换列表，false不添加</param>
        /// <param name="isGetAllPages">是否获取全部页面</param>
        public void InitPageList(ItemInfomation itemInfo, bool isAddAllToList = true, bool isGetAllPages = false)
        {
            // Starts from the full page count. Without AllPermissions, and unless isGetAllPages is
            // set, the count is capped at SystemInfos.Singleton.MaxPage. Example: 50 pages with
            // MaxPage 5 gives tempCount 5.
            int tempCount = itemInfo.TotalPages;
            if (!SoftUtility.SoftInfo.AllPermissions && itemInfo.TotalPages > SystemInfos.Singleton.MaxPage && !isGetAllPages)
                tempCount = SystemInfos.Singleton.MaxPage;
            // The saved range text is parsed by FPageNum.GetPage into page numbers.
            List<int> list = FPageNum.GetPage(itemInfo.PageRangeSave);
            // An empty list means no range was given. With isAddAllToList it becomes 1 to
            // tempCount, for example 1 to 5. Without it, the list stays empty and MaxConvertPages
            // becomes 0.
            if (list.Count <= 0)
            {
                if (isAddAllToList)
                    for (int i = 1; i <= tempCount; i++)
                        list.Add(i);
            }
            else
            {
                // With a range given, pages above the cap are removed. Walking backwards keeps the
                // remaining indices valid during RemoveAt. Example: a range of 3, 7 and 12 with
                // cap 5 leaves only 3.
                for (int i = list.Count - 1; i >= 0; i--)
                    if (list[i] > tempCount)
                        list.RemoveAt(i);
            }
            // MaxConvertPages follows the final list length, which is 1 in the example above.
            itemInfo.Pagelist = list;
            itemInfo.MaxConvertPages = list.Count;
        }

        /// <summary>
        /// 内存刷新
        /// </summary>
        protected void FlushMemory()
        {
            // A full collection runs first. Then, on Windows NT, SetProcessWorkingSetSize with -1
            // and -1 asks Windows to trim the process working set. The platform check keeps the
            // kernel32 call from running on other systems.
            GC.Collect();
            GC.SuppressFinalize(this);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }

        /// <summary>
        /// 通过格式枚举得到文件打开对话窗口的过滤器字符串
        /// 比如:GetFileExt(ConvertFormat.Pdf2Word);
        /// 将返回:PDF文件|*.pdf
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string GetFileExt(ConvertFormat format)
        {
            // Each result uses the file-dialog filter form "label|pattern;pattern". Formats not
            // listed here fall through to the empty string at the end.
            switch (format)
            {
                case ConvertFormat.Pdf2Word:
                case ConvertFormat.Pdf2Excel:
                case ConvertFormat.Pdf2PPT:
                case ConvertFormat.Pdf2Html:
                case ConvertFormat.Pdf2Txt:
                case ConvertFormat.Pdf2Img:
                case ConvertFormat.PdfSplit:
                case ConvertFormat.PdfStamp:
                case ConvertFormat.PdfEncrypt:
                case ConvertFormat.PdfExtract:
                case ConvertFormat.PdfCompress:
                case ConvertFormat.PdfDecode:
                case ConvertFormat.PdfGetImg:
                    return "PDF文件|*.pdf";
                case ConvertFormat.PdfMerge:
                    // Merge accepts PDF files and images in a single filter.
                    return "PDF文件或图片文件|*.pdf;*.bmp;*.tif;*.tiff;*.gif;*.jpg;*.jpeg;*.png;";
                case ConvertFormat.Word2Pdf:
                case ConvertFormat.Word2Excel:
                case ConvertFormat.Word2PPT:
                case ConvertFormat.Word2Html:
                case ConvertFormat.Word2Img:
                case ConvertFormat.Word2Txt:
                    return "Word文件|*.doc;*.docx";
                case ConvertFormat.Excel2Pdf:
                case ConvertFormat.Excel2Word:
                case ConvertFormat.Excel2PPT:
                case ConvertFormat.Excel2Html:
                case ConvertFormat.Excel2Img:
                case ConvertFormat.Excel2Txt:
                    return "Excel|*.xls;*.xlsx";
                case ConvertFormat.Img2Pdf:
                    return "图片文件|*.bmp;*.tif;*.tiff;*.gif;*.jpg;*.jpeg;*.png;";
                case ConvertFormat.PPT2Pdf:
                case ConvertFormat.PPT2Word:
                case ConvertFormat.PPT2Excel:
                case ConvertFormat.PPT2Html:
                case ConvertFormat.PPT2Img:
                case ConvertFormat.PPT2Txt:
                    return "PPT文件|*.ppt;*.pptx";
                // Other2Excel offers Word and PowerPoint files but not Excel.
                case ConvertFormat.Other2Excel:
                    return "文件类型|*.ppt;*.pptx;*.doc;*.docx";
                // Other2Word shares the Excel-and-PowerPoint filter with the ExcelPPT formats, so
                // Word files are not offered for it.
                case ConvertFormat.Other2Word:
                case ConvertFormat.ExcelPPT2Html:
                case ConvertFormat.ExcelPPT2Img:
                case ConvertFormat.ExcelPPT2Txt:
                    return "文件类型|*.ppt;*.pptx;*.xls;*.xlsx";
                case ConvertFormat.Other2PPT:
                    return "文件类型|*.doc;*.docx;*.xls;*.xlsx";
                case ConvertFormat.Other2Txt:
                case ConvertFormat.Other2Html:
                case ConvertFormat.Other2Img:
                    return "文件类型|*.ppt;*.pptx;*.xls;*.xlsx;*.doc;*.docx";
            }
            // Any format not matched above gets an empty filter.
            return "";
        }

        /// <summary>
        /// 通过格式枚举得到文件类型的描述
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string GetFileTypeDescribe(ConvertFormat format)
        {
            // Formats are grouped the same way as in GetFileExt, but a text label is returned.
            // Every Other format gives the same Office label, and unlisted formats give an empty
            // string.
            switch (format)
            {
                case ConvertFormat.Pdf2Word:
                case ConvertFormat.Pdf2Excel:
                case ConvertFormat.Pdf2PPT:
                case ConvertFormat.Pdf2Html:
                case ConvertFormat.Pdf2Txt:
                case ConvertFormat.Pdf2Img:
                case ConvertFormat.PdfSplit:
                case ConvertFormat.PdfStamp:
                case ConvertFormat.PdfEncrypt:
                case ConvertFormat.PdfExtract:
                case ConvertFormat.PdfCompress:
                case ConvertFormat.PdfDecode:
                case ConvertFormat.PdfGetImg:
                    return "PDF文档";
                case ConvertFormat.PdfMerge:
                    return "PDF文档或图片格式";
                case ConvertFormat.Word2Pdf:
                case ConvertFormat.Word2Excel:
                case ConvertFormat.Word2PPT:
                case ConvertFormat.Word2Html:
                case ConvertFormat.Word2Img:
                case ConvertFormat.Word2Txt:
                    return "Word文档";
                case ConvertFormat.Excel2Pdf:
                case ConvertFormat.Excel2Word:
                case ConvertFormat.Excel2PPT:
                case ConvertFormat.Excel2Html:
                case ConvertFormat.Excel2Img:
                case ConvertFormat.Excel2Txt:
                    return "Excel档";
                case ConvertFormat.Img2Pdf:
                    return "图片格式";
                case ConvertFormat.PPT2Pdf:
                case ConvertFormat.PPT2Word:
                case ConvertFormat.PPT2Excel:
                case ConvertFormat.PPT2Html:
                case ConvertFormat.PPT2Img:
                case ConvertFormat.PPT2Txt:
                    return "PPT文档";
                case ConvertFormat.Other2Excel:
                    return "Office文档";
                case ConvertFormat.Other2Word:
                    return "Office文档";
                case ConvertFormat.Other2PPT:
                    return "Office文档";
                case ConvertFormat.Other2Txt:
                case ConvertFormat.Other2Html:
                case ConvertFormat.Other2Img:
                    return "Office文档";
                case ConvertFormat.ExcelPPT2Html:
                case ConvertFormat.ExcelPPT2Img:
                case ConvertFormat.ExcelPPT2Txt:
                    return "Excel或PPT文档";

            }
            return "";
        }

        /// <summary>
        /// 这个函数用于判断文件扩容是否是所允许的.
        /// 比如:Word2Pdf,允许的文件有doc or docx
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public bool CheckFileExt(string ext, ConvertFormat format)
        {
            // ext is compared with its leading dot, as Path.GetExtension returns it. Lowercasing
            // lets ".PDF" match ".pdf".
            ext = ext.ToLower();
            string allowFormat = "";
            switch (format)
            {
                // Example: ".docx" with Word2Pdf looks for ",.docx," in ",.doc,.docx," and finds
                // it, giving true.
                case ConvertFormat.Pdf2Word:
                case ConvertFormat.Pdf2Excel:
                case ConvertFormat.Pdf2PPT:
                case ConvertFormat.Pdf2Html:
                case ConvertFormat.Pdf2Txt:
                case ConvertFormat.Pdf2Img:
                case ConvertFormat.PdfSplit:
                case ConvertFormat.PdfStamp:
                case ConvertFormat.PdfEncrypt:
                case ConvertFormat.PdfExtract:
                case ConvertFormat.PdfCompress:
                case ConvertFormat.PdfDecode:
                case ConvertFormat.PdfGetImg:
                    // Commas close off every extension, so only a whole extension matches.
                    allowFormat = ",.pdf,";
                    break;
                case ConvertFormat.PdfMerge:
                    allowFormat = ",.pdf,.bmp,.tif,.tiff,.gif,.jpg,.jpeg,.png,";
                    break;
                case ConvertFormat.Word2Pdf:
                case ConvertFormat.Word2Excel:
                case ConvertFormat.Word2PPT:
                case ConvertFormat.Word2Html:
                case ConvertFormat.Word2Img:
                case ConvertFormat.Word2Txt:
                    allowFormat = ",.doc,.docx,";
                    break;
                case ConvertFormat.Excel2Pdf:
                case ConvertFormat.Excel2Word:
                case ConvertFormat.Excel2PPT:
                case ConvertFormat.Excel2Html:
                case ConvertFormat.Excel2Img:
                case ConvertFormat.Excel2Txt:
                    allowFormat = ",.xls,.xlsx,";
                    break;
                case ConvertFormat.Img2Pdf:
                    allowFormat = ",.bmp,.tif,.tiff,.gif,.jpg,.jpeg,.png,";
                    break;
                case ConvertFormat.PPT2Pdf:
                case ConvertFormat.PPT2Word:
                case ConvertFormat.PPT2Excel:
                case ConvertFormat.PPT2Html:
                case ConvertFormat.PPT2Img:
                case ConvertFormat.PPT2Txt:
                    allowFormat = ",.ppt,.pptx,";
                    break;
                case ConvertFormat.Other2PPT:
                    allowFormat = ",.doc,.docx,.xls,.xlsx,";
                    break;
                case ConvertFormat.Other2Excel:
                    allowFormat = ",.doc,.docx,.ppt,.pptx,";
                    break;
                case ConvertFormat.Other2Txt:
                case ConvertFormat.Other2Html:
                case ConvertFormat.Other2Img:
                    allowFormat = ",.doc,.docx,.xls,.xlsx,.ppt,.pptx,";
                    break;
                case ConvertFormat.Other2Word:
                case ConvertFormat.ExcelPPT2Html:
                case ConvertFormat.ExcelPPT2Img:
                case ConvertFormat.ExcelPPT2Txt:
                    allowFormat = ",.xls,.xlsx,.ppt,.pptx,";
                    break;
                // Formats not covered here are rejected before any search.
                default:
                    return false;
            }
            // An empty ext searches for ",," which none of the lists contains, so it gives false.
            return allowFormat.IndexOf("," + ext + ",") >= 0;
        }

        /// <summary>
        /// 通过转换格式获取输出文件格式
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string GetFileOutputFormat(ConvertFormat format)
        {
            // Returns either an extension that starts with a dot or a name suffix that carries its
            // own extension, which GetFilePath splits apart. Unlisted formats give an empty
            // string.
            string exp = "";
            switch (format)
            {
                case ConvertFormat.Pdf2Word:
                case ConvertFormat.Pdf2Excel:
                case ConvertFormat.Pdf2PPT:
                case ConvertFormat.Other2Word:
                case ConvertFormat.Other2Excel:
                case ConvertFormat.Other2PPT:
                case ConvertFormat.Word2Excel:
                case ConvertFormat.Word2PPT:
                case ConvertFormat.Excel2Word:
                case ConvertFormat.Excel2PPT:
                case ConvertFormat.PPT2Word:
                case ConvertFormat.PPT2Excel:
                    // The office-document targets all take the one extension supplied by
                    // SystemInfos.Singleton.GetDocumentExt.
                    exp = SystemInfos.Singleton.GetDocumentExt();
                    break;
                case ConvertFormat.Pdf2Img:
                case ConvertFormat.PdfGetImg:
                case ConvertFormat.Other2Img:
                case ConvertFormat.Word2Img:
                case ConvertFormat.Excel2Img:
                case ConvertFormat.PPT2Img:
                case ConvertFormat.ExcelPPT2Img:
                    // The configured image format is lowercased and given a leading dot. For
                    // example, "PNG" becomes ".png".
                    exp = "." + SystemInfos.Singleton.ImagesOutputFormat.ToLower();
                    break;
                case ConvertFormat.Pdf2Txt:
                case ConvertFormat.Other2Txt:
                case ConvertFormat.Word2Txt:
                case ConvertFormat.Excel2Txt:
                case ConvertFormat.PPT2Txt:
                case ConvertFormat.ExcelPPT2Txt:
                    exp = ".txt";
                    break;
                case ConvertFormat.PdfEncrypt:
                    // The encrypt, merge and extract suffixes carry the local time to the second.
                    // Two calls within the same second therefore produce the same suffix.
                    exp = $"_加密文档_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
                    break;
                case ConvertFormat.PdfCompress:
                    exp = "_压缩.pdf";
                    break;
                case ConvertFormat.PdfDecode:
                    exp = "_密码解除.pdf";
                    break;
                case ConvertFormat.PdfMerge:
                    exp = $"_PDF合并_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
                    break;
                case ConvertFormat.PdfSplit:
                    // The split suffix has no extension. In GetFilePath it stays whole as the name
                    // suffix, and the extension is empty.
                    exp = "_PDF分割";
                    break;
                case ConvertFormat.PdfStamp:
                    exp = "_添加水印.pdf";
                    break;
                case ConvertFormat.PdfExtract:
                    exp = $"_页面提取_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
                    break;
                case ConvertFormat.Img2Pdf:
                case ConvertFormat.Word2Pdf:
                case ConvertFormat.Excel2Pdf:
                case ConvertFormat.PPT2Pdf:
                    exp = ".pdf";
                    break;
                case ConvertFormat.Pdf2Html:
                case ConvertFormat.Other2Html:
                case ConvertFormat.Word2Html:
                case ConvertFormat.Excel2Html:
                case ConvertFormat.PPT2Html:
                case ConvertFormat.ExcelPPT2Html:
                    exp = ".html";
                    break;
            }
            // An empty result does not start with a dot. GetFilePath therefore splits it into an
            // empty suffix and an empty extension.
            return exp;
        }

        /// <summary>
        /// 获取格式支持列表
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string GetFileFormat(ConvertFormat format)
        {
            // Lists extensions separated by "、" for display.
            string formats = "";
            // Other2Word is grouped with the ExcelPPT formats here as well, and unlisted formats
            // return an empty string.
            switch (format)
            {
                case ConvertFormat.Pdf2Word:
                case ConvertFormat.Pdf2Excel:
                case ConvertFormat.Pdf2PPT:
                case ConvertFormat.Pdf2Html:
                case ConvertFormat.Pdf2Txt:
                case ConvertFormat.Pdf2Img:
                case ConvertFormat.PdfSplit:
                case ConvertFormat.PdfStamp:
                case ConvertFormat.PdfEncrypt:
                case ConvertFormat.PdfExtract:
                case ConvertFormat.PdfCompress:
                case ConvertFormat.PdfDecode:
                case ConvertFormat.PdfGetImg:
                    formats = ".pdf";
                    break;
                case ConvertFormat.PdfMerge:
                    formats = ".pdf、.jpg、.jpeg、.gif、.png、.bmp、.tif、.tiff";
                    break;
                case ConvertFormat.Word2Pdf:
                case ConvertFormat.Word2Excel:
                case ConvertFormat.Word2PPT:
                case ConvertFormat.Word2Html:
                case ConvertFormat.Word2Img:
                case ConvertFormat.Word2Txt:
                    formats = ".doc、.docx";
                    break;
                case ConvertFormat.Excel2Pdf:
                case ConvertFormat.Excel2Word:
                case ConvertFormat.Excel2PPT:
                case ConvertFormat.Excel2Html:
                case ConvertFormat.Excel2Img:
                case ConvertFormat.Excel2Txt:
                    formats = ".xls、.xlsx";
                    break;
                case ConvertFormat.Img2Pdf:
                    formats = ".jpg、.jpeg、.gif、.png、.bmp、.tif、.tiff";
                    break;
                case ConvertFormat.PPT2Pdf:
                case ConvertFormat.PPT2Word:
                case ConvertFormat.PPT2Excel:
                case ConvertFormat.PPT2Html:
                case ConvertFormat.PPT2Img:
                case ConvertFormat.PPT2Txt:
                    formats = ".ppt、.pptx";
                    break;
                case ConvertFormat.Other2Excel:
                    formats = ".doc、.docx、.ppt、.pptx";
                    break;
                case ConvertFormat.Other2PPT:
                    formats = ".doc、.docx、.xls、.xlsx";
                    break;
                case ConvertFormat.Other2Txt:
                case ConvertFormat.Other2Html:
                case ConvertFormat.Other2Img:
                    formats = ".doc、.docx、.xls、.xlsx、.ppt、.pptx";
                    break;
                case ConvertFormat.Other2Word:
                case ConvertFormat.ExcelPPT2Html:
                case ConvertFormat.ExcelPPT2Img:
                case ConvertFormat.ExcelPPT2Txt:
                    formats = ".ppt、.pptx、.xls、.xlsx";
                    break;
            }
            // For the display lists, PDF and image formats list the extensions in a different
            // order from the filter strings.
            return formats;
        }
    }
}
