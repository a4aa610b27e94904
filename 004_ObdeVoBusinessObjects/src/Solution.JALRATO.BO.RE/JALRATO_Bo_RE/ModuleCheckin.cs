using Microsoft.Data.Sqlite;
using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Extension;
using Csla;
using Csla.Rules;
using Csla.Serialization.Mobile;
using JALRATO.Interfaces;
using JALRATO.API;
using JALRATO.API.Security;
using JALRATO.QD.Extension;
using System.ComponentModel.DataAnnotations;
using JALRATO.BO.UP;
using JALRATO.BO.UP.BCU;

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
