using System.Globalization;
using CyneZa.Models.Workstations;

namespace CyneZa.Converters;

/// <summary>Pairs a credential with its workstation for the workstation card's commands.</summary>
public class WorkstationCredentialParamsConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        => values is [WsBaseCredentialsModel credential, WorkstationAccountModel workstation]
            ? new WorkstationCredentialParams(credential, workstation)
            : null;

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
