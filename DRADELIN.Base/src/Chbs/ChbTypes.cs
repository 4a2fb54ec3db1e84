using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Chbs
{
}
