namespace SIP.DNS {
  /** Cache of resolved names; the Resolver keeps a field of it and uses no member yet */
  public class Cache {
  }
}
