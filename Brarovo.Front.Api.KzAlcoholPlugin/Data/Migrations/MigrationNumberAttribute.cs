/*
 * Attaches a migration number to a class without passing it to subclasses; the parameterless form
 * is marked obsolete and gives 0.
 */
using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations
{
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  internal sealed class MigrationNumberAttribute(int migrationNumber) : Attribute
  {
    [Obsolete("Укажите номер миграции")]
    public MigrationNumberAttribute() : this(0)
    {
    }

    public int MigrationNumber { get; } = migrationNumber;
  }
}
