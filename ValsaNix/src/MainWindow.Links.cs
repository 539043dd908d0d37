/*
 * Picks a preview image address for a news item from the type of its first attachment, falling
 * back to a default image on the update server. It also handles clicks on bottom-menu controls by
 * passing the string stored in the clicked control's Tag to Process.Start.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.IO.Compression;
using Microsoft.CSharp.RuntimeBinder;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {

        #region Предварительная обработка данных

        public static string GetImgNews(dynamic news)
        {
            // Only the first attachment is consulted, and it is assumed to exist.
            dynamic attachment = news.attachments[0];
            // Kept as the result when the attachment type is not video, photo or link.
            string image_url = update_server_adress + "res/img_news.png";

            if (attachment.type == "video")
            {
                var image = attachment.video.image;
                // Index 2 takes the third entry, so at least three entries are required.
                image_url = image[2].url;
            }
            else
            {
                if (attachment.type == "photo")
                {
                    var sizes = attachment.photo.sizes;
                    image_url = sizes[2].url;
                }
                else
                {
                    if (attachment.type == "link")
                    {
                        var sizes = attachment.link.photo.sizes;
                        image_url = sizes[2].url;
                    }
                }
            }

            return image_url;
        }

        public void BottomMenu_ClickOnItem(object sender, EventArgs eventArgs)
        {
            // This matches the exact runtime type name, so subclasses of these controls fall
            // through to the default case.
            switch (sender.GetType().ToString())
            {
                case "System.Windows.Controls.TextBlock":
                    {
                        Process.Start((string)((System.Windows.Controls.TextBlock)sender).Tag);
                    }
                    break;
                case "System.Windows.Controls.Image":
                    {
                        Process.Start((string)((System.Windows.Controls.Image)sender).Tag);
                    }
                    break;
                case "System.Windows.Controls.Primitives.ToggleButton":
                    {
                        Process.Start((string)((System.Windows.Controls.Primitives.ToggleButton)sender).Tag);
                    }
                    break;
                default:
                    {
                        // Any other sender type is reported through Trabl with this code, and no
                        // process is started.
                        Trabl("#BMCOI01");
                    }
                    break;
            }
        }

        #endregion
    }
}
