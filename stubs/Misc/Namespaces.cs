// Stand-in for the namespaces the scripts import but use nothing from (RDG, Popcron, DataModels, Entities):
// a `using` needs the namespace to exist, so each holds one empty internal type.
namespace RDG {
    internal class Namespace {
    }
}

namespace Popcron {
    internal class Namespace {
    }
}

namespace DataModels {
    internal class Namespace {
    }
}

namespace Entities {
    internal class Namespace {
    }
}
