// The rune ritual (job 8).
=== ritual ===
The runes are silent.
-> camp
