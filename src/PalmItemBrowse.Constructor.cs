/*
 * Constructs the page from its XAML layout.
 */
using LanvaTix.ViewModels;
using System;
using Xamarin.Forms;

namespace LanvaTix
{
    public partial class PalmItemBrowse : ContentPage
    {
        public PalmItemBrowse()
        {
            // Named XAML elements are null before this call.
            InitializeComponent();
        }
    }
}
