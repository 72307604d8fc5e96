namespace Brimeto.GalneNix.GNSS.Corrections
{
    /// <summary>
    /// NTRIP stream settings: the mount point's source-table entry and the caster credentials.
    /// </summary>
    public interface ISettingsNTRIP
    {
        NTRIPSourceTableEntry SourceDetails { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        ISettingsNTRIP Clone();
    }
}
