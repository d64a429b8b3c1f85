@echo off
echo Sample Quest started with: %*
pause
