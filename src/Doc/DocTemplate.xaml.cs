/*
 * Hosts a template page inside a frame, choosing the page class from the view's Type string. Only
 * the TemplateGrid type name is recognised. Any other type leaves PageHost null, so nothing is
 * shown. Close passes the call on to the hosted grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DorbeVan.Manager.Template;

namespace DorbeVan.Manager.Doc
{
    /// <summary>
    /// Interaction logic for DocTemplate.xaml
    /// </summary>
    public partial class DocTemplate : UserControl
    {
        public Page PageHost;

        public DocTemplate(TemplateView templateView)
        {
            InitializeComponent();

            try
            {
                switch(templateView.Type)
                {
                    case "DorbeVan.Manager.Template.TemplateGrid":
                        PageHost = new TemplateGrid(templateView);
                        break;
                }
                // PageHost stays null for an unknown type, so the frame does not navigate.
                if (PageHost != null) UX_Frame.Navigate(PageHost);
            }
            catch (Exception e0)
            {
                
            }
        }

        public void Close()
        {
            if (PageHost != null)
            {
                if (PageHost is TemplateGrid)
                {
                    var host = PageHost as TemplateGrid;
                    host.Close();
                }
            }
        }
    }
}
