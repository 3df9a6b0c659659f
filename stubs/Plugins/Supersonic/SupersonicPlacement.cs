// Stand-in for the Supersonic SDK's SupersonicPlacement: a reward placement's details. No placement exists
// here (no ad is ever available), so the type carries nothing.
public class SupersonicPlacement
{
}
