/*
 * Keeps one view model in a lazily created shared instance for handing over and clearing.
 */
using GalaSoft.MvvmLight;

namespace TALDANIA.Droid {
  public class BagService {
    private static BagService _instance;
    public ViewModelBase Item { get; set; }

    public static BagService Instance() {
      if (_instance == null) {
        _instance = new BagService();
      }
      return _instance;
    }

    /// <summary>
    /// Afterwards Item reads null until set again.
    /// </summary>
    public void Empty() {
      Item = null;
    }
  }
}
