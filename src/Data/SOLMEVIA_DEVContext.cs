/*
 * EF Core context for the animal, herd, farmer, user, growth, mating and technician tables, with
 * fixed lookup rows that growth and mating rows point at by id. The seed rows are written when
 * EnsureCreated first builds the database.
 */
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Models;
using Microsoft.EntityFrameworkCore;

namespace API_SOLMEVIA.Data;

public class SOLMEVIA_DEVContext : DbContext
{
    public SOLMEVIA_DEVContext(DbContextOptions<SOLMEVIA_DEVContext> options) : base(options)
    {
    }

    public DbSet<ABuffAnimal> ABuffAnimals { get; set; }
    public DbSet<HBuffHerd> HBuffHerds { get; set; }
    public DbSet<TblFarmers> Tbl_Farmers { get; set; }
    public DbSet<TblUsersModel> TblUsersModels { get; set; }
    public DbSet<GrowthModel> Tbl_GrowthModel { get; set; }
    public DbSet<GworthStatusModel> Tbl_GworthStatusModel { get; set; }
    public DbSet<TblMatingModel> Tbl_MatingModel { get; set; }
    public DbSet<TblMatingTypeModel> Tbl_MatingTypeModel { get; set; }
    public DbSet<TblHeatTypeModel> Tbl_HeatTypeModel { get; set; }
    public DbSet<TblTechnician> TblTechnicians { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Each status gets Id and StatusId equal to its array position plus one, so Breeding Bull
        // is 1, Yearling Bull 3, Heifer 6 and Cow 8. The tests depend on these numbers, so
        // reordering the array renumbers every status.
        string[] statuses = { "Breeding Bull", "Young Bull", "Yearling Bull", "Male Calf", "Female Calf", "Heifer", "Pregnant", "Cow" };
        modelBuilder.Entity<GworthStatusModel>().HasData(
            statuses.Select((name, i) => new GworthStatusModel { Id = i + 1, StatusId = i + 1, StatusName = name }));
        modelBuilder.Entity<TblMatingTypeModel>().HasData(
            new TblMatingTypeModel { Id = 1, Name = "Natural Mating" },
            new TblMatingTypeModel { Id = 2, Name = "Artificial Insemination" });
        modelBuilder.Entity<TblHeatTypeModel>().HasData(
            new TblHeatTypeModel { Id = 1, Name = "Natural Heat" },
            new TblHeatTypeModel { Id = 2, Name = "Synchronized Heat" });
    }
}
