// Ten request files import Infrastructure.WebApi and use no type from it. The namespace is
// declared here, empty, so it exists only inside this assembly (a global Infrastructure namespace
// seen by other assemblies would break their "using Infrastructure = GarsaRo.Infrastructure;").
namespace Infrastructure.WebApi
{
}
