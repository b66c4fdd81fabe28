// Stand-in for the namespaces the scripts import but use nothing from (RDG, Popcron, DataModels, Entities):
// a `using` needs the namespace to exist, so each holds one empty internal type.
namespace RDG {
    internal class _ {
    }
}

namespace Popcron {
    internal class _ {
    }
}

namespace DataModels {
    internal class _ {
    }
}

namespace Entities {
    internal class _ {
    }
}
