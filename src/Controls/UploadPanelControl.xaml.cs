/*
 * Shows one picture with editable title and note text boxes and passes their edits on to the host.
 * Title and Note keep their own copy and write it into the boxes. Each change in a box raises
 * TitleTextChanged or NoteTextChanged with this control as sender and empty event args, so
 * listeners get no text from the event. PictureIndex is only stored for the host.
 */
namespace FunShot.Controls
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;

    public partial class UploadPanelControl : UserControl
    {
        private bool _isShowTitle = true;
        private bool _isShowNote = true;

        public UploadPanelControl()
        {
            InitializeComponent();
        }

        public int PictureIndex { get; set; }

        public String Title
        {
            get
            {
                return _title;
            }

            set
            {
                // The field is written only here, so it holds the last value assigned through the
                // property, not text typed into the box later.
                _title = value;
                // Assigning Text also fires the box's TextChanged handler, so TitleTextChanged is
                // raised for assigned values as well as typed ones.
                txbTitle.Text = value;
            }
        }

        public String Note
        {
            get
            {
                return _note;
            }

            set
            {
                _note = value;
                txbNote.Text = value;
            }
        }

        public bool IsShowTitle
        {
            get
            {
                return _isShowTitle;
            }

            set
            {
                _isShowTitle = value;

                // The flag drives only the box's IsEnabled, not its Visibility, so false leaves
                // the title on screen but not editable.
                if (_isShowTitle)
                {
                    txbTitle.IsEnabled = true;
                }
                else
                {
                    txbTitle.IsEnabled = false;
                }
            }
        }

        public bool IsShowNote
        {
            get
            {
                return _isShowNote;
            }

            set
            {
                _isShowNote = value;

                if (_isShowNote)
                {
                    txbNote.IsEnabled = true;
                }
                else
                {
                    txbNote.IsEnabled = false;
                }
            }
        }

        public void SetImageSource(Stream stream)
        {
            // SetSource reads the stream during this call, so it must be positioned at the image
            // data; the decoded bitmap replaces any earlier picture.
            BitmapImage bmp = new BitmapImage();
            bmp.SetSource(stream);
            imgPicture.Source = bmp;
        }

        public event RoutedEventHandler TitleTextChanged;
        public event RoutedEventHandler NoteTextChanged;
        
        private string _title;
        private string _note;

        private void txbTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TitleTextChanged != null)
            {
                TitleTextChanged(this, new RoutedEventArgs());
            }
        }

        private void txbNote_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (NoteTextChanged != null)
            {
                NoteTextChanged(this, new RoutedEventArgs());
            }
        }

        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
