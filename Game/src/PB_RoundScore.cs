/// <summary>
/// One player's result of a round; -1 marks unset numbers, as in PB_User.
/// </summary>
public class PB_RoundScore
{
	public float score = -1;
	public float xp = -1;
	public float hp = -1;
	public int bet_amount = -1;
	
	/// <summary>
	/// Overwrites all four numbers with the source's, unset -1 marks included; a null source
	/// changes nothing.
	/// </summary>
	public void copy(PB_RoundScore roundScore)
	{
		if(roundScore == null)
		{
			return;
		}
		
		score = roundScore.score;
		xp = roundScore.xp;
		hp = roundScore.hp;
		bet_amount = roundScore.bet_amount;
	}
	
	/// <summary>
	/// Logs the class name, then each field as one "name := value" line on PlayblazerManager's
	/// Server channel.
	/// </summary>
	public void console()
	{
		PlayblazerManager.PB_DebugLog( "class        := " + this.GetType().ToString() );
		PlayblazerManager.PB_DebugLog( "score        := " + score );
		PlayblazerManager.PB_DebugLog( "xp           := " + xp );
		PlayblazerManager.PB_DebugLog( "hp           := " + hp );
		PlayblazerManager.PB_DebugLog( "bet_amount   := " + bet_amount );
	}
}
