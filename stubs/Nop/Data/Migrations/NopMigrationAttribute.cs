// Stand-in of the host's migration attribute: the version is the date and time the migration was written.
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

public enum MigrationProcessType
{
    NoMatter,
    Installation,
    Update
}

public class NopMigrationAttribute : MigrationAttribute
{
    /// <param name="dateTime">The date and time as "yyyy/MM/dd HH:mm:ss:fffffff" (or a shorter form)</param>
    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType processType = MigrationProcessType.NoMatter)
        : base(GetVersion(dateTime), description)
    {
        ProcessType = processType;
    }

    public MigrationProcessType ProcessType { get; }

    private static long GetVersion(string dateTime)
    {
        string[] formats = ["yyyy/MM/dd HH:mm:ss:fffffff", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd"];

        return DateTime.ParseExact(dateTime, formats, CultureInfo.InvariantCulture, DateTimeStyles.None).Ticks;
    }
}
