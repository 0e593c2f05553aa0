/*
 * Lets the user page through a PDF and rotate single pages in quarter-turn steps, rendering the
 * current page as a 300 dpi PNG. Image files are first converted to a temporary PDF. The source is
 * then decrypted, saved into a memory stream and reopened as Pdf, and rotations are applied to
 * that copy. Changing CurrentPage or rotating clears IsLoaded and starts a background render,
 * which sets CurrentBitmap and IsLoaded when it finishes. Dispose saves the edited copy to a
 * timestamped file and either records it as the item's TempPath or reloads it into SourcePdf.
 */
using System;
using System.IO;
using ValdeLia.Utility.SoftUtility;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using ValdeLia.Dialogs;
using ValdeLia.Utility.General;
using ValdeLia.UserControls;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Aspose.Pdf;
using PDFConvert.Common.Converters;
using PDFConvert.Common.Models;
using PDFConvert.Common.Enums;

namespace PDFConvert.Common.Dialogs
{
    /// <summary>
    /// DlgRotatePreview的ViewModel
    /// </summary>
    public class DlgRotatePreviewViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// 源文档
        /// </summary>
        public Aspose.Pdf.Document SourcePdf { get; set; }

        /// <summary>
        /// 修改后的文档
        /// </summary>
        public Aspose.Pdf.Document Pdf { get; set; }

        /// <summary>
        /// Pdf is opened from this stream, and Pdf.Save() writes back to it, so the stream stays
        /// open until Dispose.
        /// </summary>
        public MemoryStream PdfStream { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        public int PagesTotal
        {
            get
            {
                // PagesTotal is zero until Init has loaded Pdf, for example when the item
                // constructor returned early.
                if (Pdf == null)
                {
                    return 0;
                }

                return Pdf.Pages.Count;
            }
        }
        
        string m_iCurrentPage = "0";

        /// <summary>
        ///当前页数
        /// </summary>
        public string CurrentPage
        {
            get { return m_iCurrentPage; }
            set
            {
                string sPage = value;

                //正则表达式只允许数字
                Regex op = new Regex("^[0-9]*$");

                // Input containing anything other than digits, even a space or a minus sign, is
                // dropped and the old page is kept.
                if (op.IsMatch(sPage))
                {
                    // Values above PagesTotal are rejected as well, leaving the old page in place.
                    if (GeneralUtility.ToInt(sPage) <= PagesTotal)
                    {
                        sPage = sPage.Trim();
                        SetProperty(ref m_iCurrentPage, sPage);
                        // Only a page within 1..PagesTotal triggers a render and updates the
                        // navigation flags; any other accepted value changes only the text.
                        if (GeneralUtility.ToInt(value) <= PagesTotal && GeneralUtility.ToInt(value) > 0)
                        {
                            ChangeCurrentBitmap();
                            // Example: page 1 of 3 disables Previous and enables Next; page 3 of 3
                            // does the reverse.
                            IsBeforePageEnabled = GeneralUtility.ToInt(CurrentPage) - 1 > 0;
                            IsNextPageEnabled = PagesTotal - GeneralUtility.ToInt(CurrentPage) > 0;
                        }
                    }
                }
            }
        }

        ImageSource m_cCurrentBitmap;
        /// <summary>
        /// 图片
        /// </summary>
        public ImageSource CurrentBitmap
        {
            get
            {
                return m_cCurrentBitmap;
            }
            set
            {
                SetProperty(ref m_cCurrentBitmap, value);
            }
        }

        GifImage m_cLoadingAnimate;
        /// <summary>
        /// 载入动画
        /// </summary>
        public GifImage LoadingAnimate
        {
            get { return m_cLoadingAnimate; }
            set 
            { 
                SetProperty(ref m_cLoadingAnimate, value);
            }
        }

        bool m_bIsLoaded;
        /// <summary>
        /// 图片是否加载
        /// </summary>
        public bool IsLoaded
        {
            get { return m_bIsLoaded; }
            set 
            {
                // True stops the loading animation and false restarts it. Both enabled
                // notifications are then re-raised, because their getters return false while not
                // loaded even though the stored values are unchanged.
                bool bLoaded = value;
                SetProperty(ref m_bIsLoaded, bLoaded);
                if (bLoaded)
                {
                    LoadingAnimate?.StopAnimate();
                }
                else
                {
                    LoadingAnimate?.StartAnimate();
                }

                //重置指令
                OnPropertyChanged("IsBeforePageEnabled");
                OnPropertyChanged("IsNextPageEnabled");
            }
        }

        /// <summary>
        /// 300 dpi PNG renderer for the preview; ChangeCurrentBitmap also uses it as its lock
        /// object.
        /// </summary>
        Aspose.Pdf.Devices.PngDevice Device = new Aspose.Pdf.Devices.PngDevice(new Aspose.Pdf.Devices.Resolution(300));

        /// <summary>
        /// 需预览的文件
        /// </summary>
        public ItemInfomation Item { get; set; }

        bool m_bIsBeforePageEnabled;
        /// <summary>
        /// 前一页按钮是否可用
        /// </summary>
        public bool IsBeforePageEnabled
        {
            get
            {
                // Navigation stays disabled while a page is rendering, whatever the stored flag
                // says.
                if (!IsLoaded)
                {
                    return false;
                }
                return m_bIsBeforePageEnabled;
            }
            set
            {
                SetProperty(ref m_bIsBeforePageEnabled, value);
            }
        }

        bool m_bIsNextPageEnabled;
        /// <summary>
        /// 后一页按钮是否可用
        /// </summary>
        public bool IsNextPageEnabled
        {
            get
            {
                if (!IsLoaded)
                {
                    return false;
                }
                return m_bIsNextPageEnabled;
            }
            set
            {
                SetProperty(ref m_bIsNextPageEnabled, value);
            }
        }

        /// <summary>
        /// 切换页面指令
        /// </summary>
        public ICommand ChangePageCommand { get; set; }

        /// <summary>
        /// 切换旋转方向
        /// </summary>
        public ICommand ChangeRotationCommand { get; set; }

        public DlgRotatePreviewViewModel(ItemInfomation itemInfomation)
        {
            InitLoadingAnimate();

            this.Item = itemInfomation;
            this.Item.IsUsedTempPath = true;

            string sPath = Item.SourceFilePath;

            Img2Pdf img2pdf = new();
            // Image files need a PDF to preview; an existing TempPath file is reused instead of
            // converting the image again.
            if (img2pdf.CheckFileExt(System.IO.Path.GetExtension(sPath), ConvertFormat.Img2Pdf))
            {
                if (string.IsNullOrWhiteSpace(Item.TempPath) || !File.Exists(Item.TempPath))
                {
                    string sImg2Pdf = GeneralUtility.GetFilePathOfTimeStamp(".pdf");
                    try
                    {
                        img2pdf.Img2PDFNest(sPath, sImg2Pdf);
                        //图片方向不同，需使用图片向量转化
                        if (!File.Exists(sImg2Pdf))
                        {
                            // The second attempt, with the extra flag set, runs only when the
                            // first attempt produced no file.
                            img2pdf.Img2PDFNest(sPath, sImg2Pdf, true);
                        }
                        if (File.Exists(sImg2Pdf))
                        {
                            Item.TempPath = sImg2Pdf;
                            Item.IsUsedTempPath = true;
                            Globals.TempFileList.Add(sImg2Pdf);
                        }
                        else
                        {
                            DlgMessage.OkCancel("生成预览图图失败", "提示", "", true, "确定");
                            // Returning here leaves SourcePdf and Pdf null, so PagesTotal is 0 and
                            // Dispose does nothing.
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        DlgMessage.OkCancel("生成预览图图失败", "提示", "", true, "确定");
                        return;
                    }
                }
            }

            // An existing TempPath wins over the source path, including one written by an earlier
            // preview's Dispose, so earlier rotations are reopened.
            if (!string.IsNullOrWhiteSpace(Item.TempPath) && File.Exists(Item.TempPath))
            {
                sPath = Item.TempPath;
            }
            // Item.Password opens encrypted sources; Init then decrypts them.
            this.SourcePdf = new Aspose.Pdf.Document(sPath, Item.Password);
            Init();
        }

        public DlgRotatePreviewViewModel(Aspose.Pdf.Document pdf)
        {
            InitLoadingAnimate();

            this.SourcePdf = pdf;

            Init();
        }

        ~DlgRotatePreviewViewModel()
        {
            // On the finaliser path the edited copy is still saved, but PdfStream is left to the
            // garbage collector.
            Dispose(false);
        }

        /// <summary>
        /// 初始化载入动画
        /// </summary>
        private void InitLoadingAnimate()
        {
            GifImage loadingAnimate = new GifImage(Properties.Resources.loading);
            loadingAnimate.Height = 70;
            loadingAnimate.Width = 70;
            LoadingAnimate = loadingAnimate;

            // Going through the IsLoaded setter starts the animation, which runs until the first
            // render finishes.
            IsLoaded = false;
        }

        public void Init()
        {          
            PdfStream = new MemoryStream();
            // Decrypting before the save makes the in-memory copy unencrypted, so it can be
            // reopened without a password.
            SourcePdf.Decrypt();
            SourcePdf.Save(PdfStream);
            Pdf = new Aspose.Pdf.Document(PdfStream);          

            ChangePageCommand = new Commands<string>(ChangePage);

            ChangeRotationCommand = new Commands<string>(ChangeRotation);

            // Setting the page through the property triggers the first render. If the document has
            // zero pages, "1" is rejected and IsLoaded stays false.
            CurrentPage = "1";
        }

        public void ChangeCurrentBitmap()
        {
            // Runs on a worker thread. CurrentBitmap and IsLoaded are set from there, and the page
            // number is read only when the task runs. The tasks render one at a time, as they share
            // Pdf and Device.
            Task.Factory.StartNew(() =>
            {
                int index = GeneralUtility.ToInt(CurrentPage);
                // An out-of-range page skips rendering but still sets IsLoaded, so the controls
                // come back.
                if (index > 0 && index <= PagesTotal)
                {
                    lock (Device)
                    {
                        var page = Pdf.Pages[index];

                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Renders the 1-based page to PNG bytes in memory, decodes them with
                            // System.Drawing and converts the result to a WPF BitmapImage.
                            Device.Process(page, ms);
                            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ms))
                            {
                                BitmapImage img = ImagesUtility.ToBitmapImage(bitmap);
                                CurrentBitmap = img;
                            }
                        }
                    }
                }
                IsLoaded = true;
            });
        }

        public void ChangePage(string index)
        {
            // IsLoaded is cleared first, so navigation stays disabled until the render completes.
            // If the setter rejects the page, no render runs and IsLoaded stays false.
            IsLoaded = false;
            CurrentPage = index;
        }

        public void ChangeRotation(string sDirection)
        {
            IsLoaded = false;
            int index = GeneralUtility.ToInt(CurrentPage);
            if (index > 0 && index <= PagesTotal)
            {
                var page = Pdf.Pages[index];
                // The rotation is treated as an integer step from 0 to 3 that wraps around. One
                // step left from on0 becomes on270, and one step right past on270 becomes on0.
                Rotation rotation = page.Rotate;

                // The comparison ignores case, and any string other than "left" turns the page
                // right.
                if (sDirection.ToLower() == "left")
                {
                    rotation -= 1;
                }
                else
                {
                    rotation += 1;
                }

                if ((int)rotation < 0)
                {
                    rotation = Rotation.on270;
                }
                else if ((int)rotation > 3)
                {
                    rotation = Rotation.on0;
                }

                page.Rotate = rotation;

                // Writes the change back into PdfStream before the page is re-rendered.
                Pdf.Save();

                ChangeCurrentBitmap();
            }
            else
            {
                // No valid page means no render will reset IsLoaded, so it is restored here.
                IsLoaded = true;
            }
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool m_bDisposed = false;
        protected virtual void Dispose(bool disposing)
        {
            // Pdf is null when the constructor stopped early, so there is nothing to save.
            if (m_bDisposed || Pdf == null)
            {
                return;
            }

            // A fresh timestamped path is used for each save.
            string sTempPath = GeneralUtility.GetFilePathOfTimeStamp(".pdf");
            try
            {
                string sTempDir = System.IO.Path.GetDirectoryName(sTempPath);
                if (!string.IsNullOrWhiteSpace(sTempDir))
                {
                    // Creates the target folder if it does not exist before saving into it.
                    System.IO.Directory.CreateDirectory(sTempDir);
                }

                Pdf.Save(sTempPath);

                Pdf.FreeMemory();
                Pdf.Dispose();
                if (File.Exists(sTempPath))
                {
                    //如果指定了itemInfomation，则更新缓存文件路径到itemInfomation.TempPath
                    if (Item != null)
                    {
                        // With an item, the saved file becomes its TempPath, which the next
                        // preview of the same item reopens, and it is listed in TempFileList.
                        Item.TempPath = sTempPath;
                        Globals.TempFileList.Add(sTempPath);
                    }
                    else
                    {
                        SourcePdf?.FreeMemory();
                        SourcePdf?.Dispose();

                        // Without an item, the document given to the constructor is disposed and
                        // replaced by the saved copy, so the rotated result is available only
                        // through SourcePdf. The temporary file is deleted afterwards.
                        SourcePdf = new Aspose.Pdf.Document(sTempPath);
                        File.Delete(sTempPath);
                    }
                }
                else
                {
                    DlgMessage.OkCancel("旋转失败", "提示", "",false, "确定");
                }
                if (disposing)
                {
                    // PdfStream is released only on an explicit Dispose; the finaliser path skips
                    // it.
                    PdfStream?.Dispose();

                }
            }
            catch (Exception)
            {
                // An error is reported only if no non-empty file was written; a failure after a
                // successful save shows no message.
                if (!File.Exists(sTempPath) || new FileInfo(sTempPath).Length == 0)
                {
                    DlgMessage.OkCancel("旋转失败","提示","",false, "确定");
                }
            }

            // The flag is set even after a failure, so a second Dispose call does nothing.
            m_bDisposed = true;
        }
        #endregion
    }
}
