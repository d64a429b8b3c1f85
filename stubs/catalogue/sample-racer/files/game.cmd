@echo off
echo Sample Racer started with: %*
pause
