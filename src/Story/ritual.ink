// The rune ritual (job 8): one rune falls for each day since the last reading.
=== ritual ===
The capsule rests on the table. {DAYS_ELAPSED} {DAYS_ELAPSED == 1:day|days} on the road since the last reading, {RUNES_LEFT} runes left. #show_capsule
+ {DAYS_ELAPSED < RUNES_LEFT} [Sleep on it first]
    ~ DAYS_ELAPSED = DAYS_ELAPSED + 1
    A night passes.
    -> ritual
+ {DAYS_ELAPSED > 0 && DAYS_ELAPSED <= RUNES_LEFT} [Read them now]
    -> reading
+ [Put the capsule away]
    Ada wraps the capsule again. #hide_capsule
    -> camp

= reading
~ G_CONSISTENCY = G_CONSISTENCY + 1.0
The needle trembles as we gather round. #capsule_insert
...
The runes fall, one for each day on the road. #capsule
{
- LAST_RUNE == 2: Many runes have spoken at once.
- LAST_RUNE == 1: The rune glows: a good omen.
- LAST_RUNE == -1: The rune darkens: a bad omen.
- else: The rune rolls away and is gone.
}
~ RUNES_LEFT = RUNES_LEFT - DAYS_ELAPSED
~ DAYS_ELAPSED = 0
Good runes: {RUNES_GOOD}. Bad runes: {RUNES_BAD}.
...
Ada wraps the capsule again. #capsule_insert_hide #hide_capsule
-> camp
