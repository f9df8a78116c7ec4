/*
 * Constructs the edit-order page by loading its XAML layout, catching any exception that loading
 * throws.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanvaTix.Models;
using LanvaTix.ViewModels;
using Plugin.CurrentActivity;
using Newtonsoft.Json;
using Plugin.SimpleAudioPlayer;

namespace LanvaTix
{
    public partial class EditOrderPage : ContentPage
    {
        public EditOrderPage ()
		{
            try {
                // If this throws, the exception is caught and the constructor still returns
                // normally with the page only partly built.
                InitializeComponent();
            } catch(Exception ex) {
                string err = ex.Message;
            }
        }
    }
}
