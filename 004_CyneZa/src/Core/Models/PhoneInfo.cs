namespace CyneZa.Core.Models
{
    /// <summary>
    /// The phone's details reported to the server; the same shape as CyneZa.Models.PhoneInfo in the app.
    /// </summary>
    public class PhoneInfo
    {
        public string Id { get; set; }
        public string Model { get; set; }
        public string OsVersion { get; set; }
        public string CurrentAppVersion { get; set; }

        public override bool Equals(object obj)
        {
            var objTyped = obj as PhoneInfo;
            return objTyped != null
                && objTyped.OsVersion == OsVersion
                && objTyped.CurrentAppVersion == CurrentAppVersion
                && objTyped.Model == Model
                && objTyped.Id == Id;
        }

        public override int GetHashCode() => HashCode.Combine(Id, Model, OsVersion, CurrentAppVersion);
    }
}
