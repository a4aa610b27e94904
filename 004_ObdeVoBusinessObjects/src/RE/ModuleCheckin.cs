/*
 * A single static entry point, CheckIn, which takes no arguments and only forwards the call to
 * RED.InvalidateCache.
 */
using Microsoft.Data.Sqlite;
using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.Database;
using Csla;
using Csla.Rules;
using Csla.Serialization.Mobile;
using JALRATO.Interfaces;
using JALRATO.API;
using System.ComponentModel.DataAnnotations;

namespace JALRATO.BO.RE
{
    public class ModuleCheckin
    {
        public static void CheckIn()
        {
            RED.InvalidateCache();
        }
    }
}
