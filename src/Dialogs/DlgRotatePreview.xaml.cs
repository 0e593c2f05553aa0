/*
 * WPF window that previews page rotations, built either from a queued item or from an already
 * opened PDF document. Each constructor creates the matching view model, binds it as DataContext
 * and calls Init. Init centres the window on its owner and hooks Closed so that the view model is
 * disposed when the window closes.
 */
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Words;
using ValdeLia.Dialogs;
using ValdeLia.Helper;
using ValdeLia.UserControls;
using ValdeLia.Utility.General;
using ValdeLia.Utility.SoftUtility;
using PDFConvert.Common.Converters;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Windows;
using Path = System.IO.Path;

namespace PDFConvert.Common.Dialogs
{
    /// <summary>
    /// DlgRotatePreview.xaml 的交互逻辑
    /// </summary>
    public partial class DlgRotatePreview : Window
    {
        #region Public Propertiesreg:访问器

        /// <summary>
        /// Model
        /// </summary>
        public DlgRotatePreviewViewModel ViewModel { get; set; }

        #endregion

        #region Constructors
        public DlgRotatePreview(ItemInfomation itemInfomation)
        {
            InitializeComponent();

            this.ViewModel = new DlgRotatePreviewViewModel(itemInfomation);

            this.DataContext = ViewModel;

            Init();
        }

        void EndTask(object sender, EventArgs e)
        {
            // Disposing writes the edited copy out, either to Item.TempPath or back into
            // SourcePdf, and releases it.
            ViewModel.Dispose();
        }

        internal DlgRotatePreview(Aspose.Pdf.Document pdf)
        {
            InitializeComponent();

            this.ViewModel = new DlgRotatePreviewViewModel(pdf);

            this.DataContext = ViewModel;

            Init();
        }

        #endregion

        #region Protected Methods

        protected void Init()
        {
            this.Closed += EndTask;
            WindowActionHelper.SetWindowCenterOwner(this);          
        }

        #endregion
    }
}
