/*
 * Lets the user edit a TextEncoding object in place. The combo chooses its encoding type, and a
 * button opens a dialog to choose the code page; the button's visibility follows whether the type
 * is CodePage. SetEncoding must be called first, because it stores the object and loads the combo.
 * Every later user edit writes straight into that same object and raises EncodingChanged, so
 * GetEncoding returns it with those edits.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.DataServices;
using System.Windows;
using Morph.CSContracts.Util;

namespace App.Controls
{
    internal sealed partial class EncodingPicker : UserControl
    {
        private TextEncoding textEncoding = null;

        public EncodingPicker()
        {
            InitializeComponent();
        }

        private void UpdateControls()
        {
            if( textEncoding == null )
            {
                return;
            }

            // The handler is detached while the combo is loaded. Otherwise this programmatic
            // selection would run OnEncodingTypeChanged, which writes back into textEncoding and
            // raises EncodingChanged.
            encodingCombo.SelectionChanged -= new SelectionChangedEventHandler( OnEncodingTypeChanged );

            encodingCombo.Initialize<TextEncodingType>( textEncoding.EncodingType );

            encodingCombo.SelectionChanged += new SelectionChangedEventHandler( OnEncodingTypeChanged );

            WpfUtil.SetVisibility( textEncoding.EncodingType == TextEncodingType.CodePage, codePageButton );
        }

        public void FocusEncoding()
        {
            encodingCombo.Focus();
        }

        private void OnCodePageClicked( object sender, RoutedEventArgs e )
        {
            var codePage = textEncoding.CodePage;

            // The dialog edits a local copy by ref. The object is changed and the event raised
            // only when Show returns true.
            if( CodePageDialog.Show( ref codePage ) )
            {
                textEncoding.CodePage = codePage;
                OnEncodingChanged(EventArgs.Empty);
            }
        }

        private void OnEncodingTypeChanged( object sender, SelectionChangedEventArgs e )
        {
            textEncoding.EncodingType = GetEncodingType();

            WpfUtil.SetVisibility( textEncoding.EncodingType == TextEncodingType.CodePage, codePageButton );

            OnEncodingChanged( EventArgs.Empty );
        }

        public TextEncodingType GetEncodingType()
        {
            return encodingCombo.SelectedEnumValue<TextEncodingType>();
        }

        public void SetEncodingType( TextEncodingType textEncodingType )
        {
            // Once SetEncoding has hooked the handler, a selection change made here also updates
            // textEncoding and raises EncodingChanged.
            encodingCombo.SelectedValue = textEncodingType;
        }

        public TextEncoding GetEncoding()
        {
            return this.textEncoding;
        }

        public void SetEncoding( TextEncoding textEncoding )
        {
            this.textEncoding = textEncoding;
            UpdateControls();
        }

        /// <summary>
        /// Gets the width of the encoding combobox
        /// </summary>
        public double GetWidth()
        {
            return encodingCombo.Width;
        }

        /// <summary>
        /// Sets the width of the encoding combobox
        /// </summary>
        public void SetWidth( double width )
        {
            encodingCombo.Width = width;
        }

        #region Events

        public event EventHandler EncodingChanged;
        protected void OnEncodingChanged( EventArgs e )
        {
            EncodingChanged?.Invoke( this, e );
        }
        #endregion
    }
}
