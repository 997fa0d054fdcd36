/*
 * Picks the MAUI data template for a workstation tab from the view model type of its item, so a
 * tab shows either the accounts view or the credentials view.
 */
using Microsoft.Maui.Controls;
using CyneZa.ViewModels;
using CyneZa.ViewModels.Controls;

namespace CyneZa.Pages;

public class WorkstationTabDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate WorkstationAccountsTemplate { get; set; }
    public DataTemplate CredentialsTemplate { get; set; }
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        if (item is WorkstationAccountsViewModel)
        {
            return WorkstationAccountsTemplate;
        }
        else if (item is CredentialsViewModel)
        {
            return CredentialsTemplate;
        }
        else 
        {
            // Any other item, including null, falls back to the accounts template.
            return WorkstationAccountsTemplate;
        }
    }
}
