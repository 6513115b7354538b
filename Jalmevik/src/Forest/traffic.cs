using System.Data.SqlClient;

namespace Jalmevik.Forest{
}
