using AlveRex.Api.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;

#nullable disable

namespace AlveRex.Api.Data.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260808165959_InitialMySql")]
    public partial class InitialMySql : Migration
    {
    }
}
