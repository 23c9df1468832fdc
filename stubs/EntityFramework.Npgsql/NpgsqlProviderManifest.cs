// Part of the stand-in EF6 provider for PostgreSQL (see NpgsqlProviderServices): the store types the models use.
namespace EntityFramework.Npgsql
{
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Linq;
    using System.Xml;

    internal class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public NpgsqlProviderManifest()
            : base(XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("ProviderManifest.xml")))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return Map(storeType, PrimitiveType.GetEdmPrimitiveType(Kind(storeType)), PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = Kind(edmType);
            return Map(edmType, this.GetStoreTypes().FirstOrDefault(x => x.PrimitiveTypeKind == kind), this.StoreTypeNameToStorePrimitiveType["varchar"]);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return null;
        }

        internal static PrimitiveTypeKind Kind(TypeUsage type)
        {
            var enumType = type.EdmType as EnumType;
            return ((PrimitiveType)(enumType != null ? enumType.UnderlyingType : type.EdmType)).PrimitiveTypeKind;
        }

        // The bounded length of a type, or null where it has none or an unbounded one.
        internal static int? MaxLength(TypeUsage type)
        {
            Facet maxLength;
            return type.Facets.TryGetValue("MaxLength", false, out maxLength) ? maxLength.Value as int? : null;
        }

        // A string with a bounded length maps to the type with a length, any other to its plain type.
        private static TypeUsage Map(TypeUsage from, PrimitiveType plain, PrimitiveType bounded)
        {
            if (plain == null || Kind(from) != PrimitiveTypeKind.String)
            {
                return TypeUsage.CreateDefaultTypeUsage(plain);
            }

            return MaxLength(from).HasValue
                ? TypeUsage.CreateStringTypeUsage(bounded, true, false, MaxLength(from).Value)
                : TypeUsage.CreateStringTypeUsage(plain, true, false);
        }
    }
}
